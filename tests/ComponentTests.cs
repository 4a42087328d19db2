/*
 * Tests two components directly, without a GameRun: the grid manager, built in a registered scene,
 * and the rolling number effect on a Text. Both are advanced frame by frame with Frames.Step.
 * ShownPads turns each pad sprite back into the square under it so the tests can check colours by
 * square.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    // The pads the grid shows, by the square each lies over.
    static Dictionary<Vector2, Color> ShownPads()
    {
        // ToDictionary throws on two pads over one square, so overlapping pads fail the test.
        return GridManager.instance.GetComponentsInChildren<SpriteRenderer>().ToDictionary(p => Isometric.ScreenToIso(p.transform.position), p => p.color);
    }

    [Fact]
    public void GridPadsFollowFreeAndTakenSquares()
    {
        EngineFixture.LoadStartup();
        // The builder must be registered before LoadScene; Init is called after one frame step,
        // once the scene is loaded.
        SceneManager.RegisterBuilder("GridScene", () => new GameObject("GridManager").AddComponent<GridManager>());
        SceneManager.LoadScene("GridScene");
        Frames.Step();
        GridManager.instance.Init();

        GridManager.instance.ShowBuildingsGrid();
        Dictionary<Vector2, Color> pads = ShownPads();
        // The building grid shows 18 × 18 = 324 pads.
        Assert.Equal(18 * 18, pads.Count);
        Assert.Equal(GridManager.redPadColor, pads[new Vector2(1, 1)]);
        Assert.Equal(GridManager.redPadColor, pads[new Vector2(15, 0)]);
        Assert.Equal(GridManager.greenPadColor, pads[new Vector2(11, 0)]);

        // A house put on free squares turns them red the next time the grid shows.
        StaticData.ParseJsonData(EngineFixture.Reply("""{"castle_buildings":[{"id":1030,"building_id":1,"x":11,"y":0}]}"""), true);
        GridManager.instance.HideAllGrids();
        GridManager.instance.ShowBuildingsGrid();
        // The house was placed at 11,0, which was green before, and the diagonal square 12,1 turns
        // red, so its footprint covers more than one square.
        Assert.Equal(GridManager.redPadColor, ShownPads()[new Vector2(12, 1)]);

        GridManager.instance.HideAllGrids();
        GridManager.instance.ShowDefenseGrid();
        pads = ShownPads();
        // The defense grid covers other squares: 19,1 and 0,18 appear, and 0,0 has no pad at all.
        Assert.Equal(GridManager.redPadColor, pads[new Vector2(18, 1)]);
        Assert.Equal(GridManager.greenPadColor, pads[new Vector2(19, 1)]);
        Assert.Equal(GridManager.greenPadColor, pads[new Vector2(0, 18)]);
        Assert.False(pads.ContainsKey(new Vector2(0, 0)));
    }

    [Fact]
    public void RollingNumberEndsOnTheGivenNumber()
    {
        // Frames.Reset starts the frame clock afresh so the half-second roll is measured from
        // here.
        Frames.Reset();
        Text text = new GameObject("Amount").AddComponent<Text>();
        RollingNumberEffect effect = text.gameObject.AddComponent<RollingNumberEffect>();

        effect.UpdateNumber(1234567, 0.5f, "+", string.Empty);
        Frames.Step();
        // After one frame the text is still mid-roll, which shows the number does not jump
        // straight to its end value.
        Assert.NotEqual("+1,234,567", text.text);
        // At most 120 frames are stepped; the loop stops early once the current number reaches the
        // target.
        for (int i = 0; i < 120 && effect.GetCurrentNumber() != 1234567; i++)
        {
            Frames.Step();
        }

        // The final text is the prefix followed by the number with thousands separators.
        Assert.Equal("+1,234,567", text.text);
    }
}
