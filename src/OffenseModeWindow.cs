/// <summary>
/// Offense placement window for a single OffenseSide: Start moves the camera over that side and
/// shows its grid, PlaceUnit places units on the same side, and OnHomeClick returns the camera to
/// the village before closing.
/// </summary>
public class OffenseModeWindow : WindowScript {
    
    public OffenseSide Side;

    public override void PopulateWindow () {
        base.PopulateWindow ();
        GuiManager.gui.blackOverlay.SetActive (false);
        BottomButtonsManager.instance.HideAll ();
    }

    // Use this for initialization
    private void Start () {
        Village.instance.SetCameraOverOffense(Side, false, 10f);
        GridManager.instance.ShowOffenseGrid(Side);
    }

    public void PlaceUnit(int UnitId)
    {
        Village.instance.NewOffenseUnitPlace(UnitId, Side);
    }

    public void OnHomeClick () {
        Village.instance.SetCameraOverVillage ();
        BottomButtonsManager.instance.CheckForCollectButton ();
        OnCloseClick ();
    }

    // Update is called once per frame
    private void Update () {
	
    }

}
