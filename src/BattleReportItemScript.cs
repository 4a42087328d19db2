/*
 * Fills one recycled scroller cell with a battle report and handles that cell's buttons. Populate
 * first hides every optional element through DisableContent. It then uses is_attack to choose
 * which side is the opponent (shown by UpdateOpponent) and which side's resources ShowResources
 * displays, sets the win or loss banner and result gradient, and turns on one star per known star
 * name. The report and messages window stored by Populate are read later by OnDeleteReport,
 * ReplayBattle, GetRevenge and RefreshCellView, so Populate must run before any of them.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class BattleReportItemScript : EnhancedUI.CustomEnhancedScroller.CustomEnhancedScrollerCellView
{
    public Text dateTimeText;
    public GameObject kingdomBanner;
    public GameObject kingdomText;
    public Text kingdomName;
    public Text opponentName;
    public GameObject attackerWin;
    public GameObject attackerLoss;
    public GameObject defenderWin;
    public GameObject defenderLoss;
    public Transform reportTypeImagesParent;
    public Text resultText;
    public Gradient resultTextGradient;
    public RectTransform starsContainer;
    public ResourceItem workersStolen;
    public ResourceItem wealthStolen;
    public ResourceItem[] goodsStolen;
    public GameObject blueprintText;
    public GameObject blueprintIcon;
    public Text blueprintsAmount;
    public GameObject revengeButton;
    public GameObject starWall;
    public GameObject starDmgOne;
    public GameObject starDmgTwo;
    public GameObject starTime;
    public GameObject starCastle;

    /// <summary>
    /// Both are set only by Populate and read by the button handlers and RefreshCellView.
    /// </summary>
    private MessagesWindowScript messageWindow;
    private BattleReport battleReport;

    /// <summary>
    /// Top and bottom colours of the result text gradient: the green pair for wins and the red pair
    /// for losses.
    /// </summary>
    private readonly Color32 ResultGradientTopGreenColor = new Color32(58, 230, 32, 255);
    private readonly Color32 ResultGradientBottomGreenColor = new Color32(28, 77, 20, 255);
    private readonly Color32 ResultGradientTopRedColor = new Color32(255, 63, 63, 255);
    private readonly Color32 ResultGradientBottomRedColor = new Color32(114, 25, 25, 255);

    public void Populate(BattleReport battleReport, MessagesWindowScript messageWindow)
    {
        this.messageWindow = messageWindow;
        this.battleReport = battleReport;
        
        // The report timestamp is server unix time, converted here to a local formatted string.
        this.dateTimeText.text = StaticData.ServerUnixToLocalFormatedDateTime(battleReport.timeStamp);

        // Cells are recycled, so everything shown for a previous report (revenge button, stars,
        // blueprints, banner) must be hidden before this report turns its own elements on.
        this.DisableContent();

        // When the local side attacked, the defender is the opponent and the attacker's resources
        // are shown; otherwise the attacker is the opponent and the defender's resources are
        // shown.
        if (this.battleReport.is_attack)
        {
            this.UpdateOpponent(this.battleReport.defender);

            this.ShowResources(this.battleReport.attacker.resources);

            if (this.battleReport.won)
            {
                this.attackerWin.SetActive(true);
                
                string resultLabel = string.Empty;

                // Status 1 gives the total victory label and 0 the plain one; any other status
                // leaves the label as an empty string.
                switch (this.battleReport.status)
                {
                    //total
                    case 1:
                        resultLabel = Translations.Translate("battle_report_victory_total");
                        break;
                    
                    //victory
                    case 0:
                        resultLabel = Translations.Translate("battle_report_victory");
                        break;
                }
                
                this.resultText.text = resultLabel;
                this.resultTextGradient.vertex1 = this.ResultGradientTopGreenColor;
                this.resultTextGradient.vertex2 = this.ResultGradientBottomGreenColor;
            }
            else
            {
                this.attackerLoss.SetActive(true);
                this.resultText.text = Translations.Translate("battle_report_defeat");
                this.resultTextGradient.vertex1 = this.ResultGradientTopRedColor;
                this.resultTextGradient.vertex2 = this.ResultGradientBottomRedColor;
            }
        }
        else
        {
            this.UpdateOpponent(this.battleReport.attacker);

            this.ShowResources(this.battleReport.defender.resources);

            // A successful defence has no total variant, so status is not checked here.
            if (this.battleReport.won)
            {
                this.defenderWin.SetActive(true);
                this.resultText.text = Translations.Translate("battle_report_victory");
                this.resultTextGradient.vertex1 = this.ResultGradientTopGreenColor;
                this.resultTextGradient.vertex2 = this.ResultGradientBottomGreenColor;
            }
            else
            {
                this.defenderLoss.SetActive(true);
                
                string resultLabel = string.Empty;
                
                // Mirrors the attacker's win case: status 1 gives the total defeat label and 0 the
                // plain one.
                switch (this.battleReport.status)
                {
                    //total
                    case 1:
                        resultLabel = Translations.Translate("battle_report_defeat_total");
                        break;
                    
                    //defeat
                    case 0:
                        resultLabel = Translations.Translate("battle_report_defeat");
                        break;
                }
                
                this.resultText.text = resultLabel;
                this.resultTextGradient.vertex1 = this.ResultGradientTopRedColor;
                this.resultTextGradient.vertex2 = this.ResultGradientBottomRedColor;
            }
        }

        // A null or empty list leaves every star hidden, as DisableContent left them.
        if (this.battleReport.starsNames != null && this.battleReport.starsNames.Count > 0)
        {
            for (int i = 0; i < this.battleReport.starsNames.Count; i++)
            {
                this.ShowStarByName(this.battleReport.starsNames[i]);
            }
        }
    }

    /// <summary>
    /// Only visibility is reset here; resultText, its gradient and opponentName are overwritten on
    /// every Populate path, so they need no reset.
    /// </summary>
    private void DisableContent()
    {
        this.kingdomBanner.SetActive(false);
        this.kingdomText.SetActive(false);
        this.kingdomName.gameObject.SetActive(false);
        this.attackerWin.SetActive(false);
        this.attackerLoss.SetActive(false);
        this.defenderWin.SetActive(false);
        this.defenderLoss.SetActive(false);
        this.workersStolen.gameObject.SetActive(false);
        this.wealthStolen.gameObject.SetActive(false);
        // Slots 0 to 2 are addressed directly, so goodsStolen must hold at least three entries.
        this.goodsStolen[0].gameObject.SetActive(false);
        this.goodsStolen[1].gameObject.SetActive(false);
        this.goodsStolen[2].gameObject.SetActive(false);
        this.blueprintText.SetActive(false);
        this.blueprintIcon.SetActive(false);
        this.blueprintsAmount.gameObject.SetActive(false);
        this.revengeButton.SetActive(false);
        this.starWall.SetActive(false);
        this.starDmgOne.SetActive(false);
        this.starDmgTwo.SetActive(false);
        this.starTime.SetActive(false);
        this.starCastle.SetActive(false);
    }

    private void ShowResources(GameResources resources)
    {
        // A negative count keeps the item hidden, while zero is still shown as "0".
        if (resources.Workers >= 0)
        {
            this.workersStolen.gameObject.SetActive(true);
            this.workersStolen.PopulateWorkers(resources.Workers.ToString());
        }

        if (resources.Wealth >= 0)
        {
            this.wealthStolen.gameObject.SetActive(true);
            this.wealthStolen.PopulateWealth(resources.Wealth.ToString());
        }

        // Goods fill slots in dictionary enumeration order, one slot per entry. With no goods,
        // slot 0 shows PopulateRandomGood with "0", so the goods row is never empty.
        if (resources.Goods != null && resources.Goods.Count > 0)
        {
            int goodsIncr = 0;
            foreach (var goodItem in resources.Goods)
            {
                this.goodsStolen[goodsIncr].gameObject.SetActive(true);
                this.goodsStolen[goodsIncr].PopulateGoods(goodItem.Key, goodItem.Value.ToString());
                goodsIncr++;
            }
        }
        else
        {
            this.goodsStolen[0].gameObject.SetActive(true);
            this.goodsStolen[0].PopulateRandomGood("0");
        }

        // Blueprint counts are summed across all kinds into one number. For example, entries of 2
        // and 3 display as 5.
        if (resources.Blueprints != null && resources.Blueprints.Count > 0)
        {
            int bpIncr = 0;
            foreach (var bpItem in resources.Blueprints)
            {
                bpIncr += bpItem.Value;
            }

            this.blueprintIcon.SetActive(true);
            this.blueprintText.SetActive(true);
            this.blueprintsAmount.gameObject.SetActive(true);
            this.blueprintsAmount.text = bpIncr.ToString();
        }
    }

    private void UpdateOpponent(BattleReportPlayer opponent)
    {
        // Types 0 and -1 show the username. Other types show a translated place label from
        // ParticipantTypeToString.
        if (opponent.type != 0 && opponent.type != -1) // neither player nor barbarians
        {
            this.opponentName.text = ParticipantTypeToString(opponent.type);
        }
        else // opponent is a player
        {
            this.opponentName.text = opponent.username;

            // Revenge is offered only to a defender facing a player. That matches
            // GoToPlayerVillage, which always travels to the report's attacker.
            if (!this.battleReport.is_attack)
            {
                this.revengeButton.SetActive(true);
            }
        }

        // The kingdom banner, label and name appear only when the opponent has both a nonzero
        // playerId and a nonzero guildId.
        if (opponent.playerId != 0 && opponent.guildId != 0)
        {
            this.kingdomBanner.SetActive(true);
            this.kingdomText.SetActive(true);
            this.kingdomName.gameObject.SetActive(true);
            this.kingdomName.text = opponent.guildName;
            KingdomBannerManager.PopulateKingdomBanner(this.kingdomBanner, opponent.bannerFormIndex, opponent.bannerSymbolIndex, opponent.bannerColorIndex);
        }
    }

    /// <summary>
    /// Maps types 1 to 5 to translated labels. Any other value yields an empty string.
    /// </summary>
    private string ParticipantTypeToString(int type)
    {
        switch (type)
        {
            case 1: return Translations.Translate("battle_province");
            case 2: return Translations.Translate("battle_city");
            case 3: return Translations.Translate("battle_holy_city");
            case 4: return Translations.Translate("battle_camp");
            case 5: return Translations.Translate("battle_fort");
        }

        return string.Empty;
    }

    /// <summary>
    /// Star names must match exactly. Unknown names are ignored and leave their star hidden.
    /// </summary>
    private void ShowStarByName(string starName)
    {
        switch (starName)
        {
            case "breach":
                starWall.SetActive(true);
                break;

            case "damage50":
                starDmgOne.SetActive(true);
                break;

            case "damage75":
                starDmgTwo.SetActive(true);
                break;

            case "fast_victory":
                starTime.SetActive(true);
                break;

            case "victory":
                starCastle.SetActive(true);
                break;
        }
    }

    public void OnDeleteReport()
    {
        // Deletion is delegated to the messages window, which receives the report object stored by
        // Populate.
        this.messageWindow.DeleteBattleReport(this.battleReport);
    }

    public void ReplayBattle()
    {
        // The replay is requested by report id, and then the battle window is marked as showing a
        // replay.
        Battles.instance.ReplayBattle(this.battleReport.id);
        BattleWindow window = GuiManager.gui.allWindows[8] as BattleWindow; //8 = battle window id
        window.isReplay = true;
    }

    public void GetRevenge()
    {
         // Runs as a coroutine so that the camera transition can finish before the village switch.
         StartCoroutine(this.GoToPlayerVillage());
    }

    private System.Collections.IEnumerator GoToPlayerVillage()
    {
        // Clouds and a 0.6 second zoom start together. The wait of the same length lets the zoom
        // complete before the attacker's village is loaded and window 6 is opened.
        CloudsManager.Clouds.Show();
        CameraScript.instance.ZoomOnPosition(CameraScript.instance.attachedCamera.transform.position, CameraScript.instance.minZoom, CameraScript.instance.attachedCamera.orthographicSize, 0.6f, true);
        yield return new WaitForSeconds(0.6f);
        Village.instance.ShowNeighbor(this.battleReport.attacker.playerId, this.battleReport.attacker.username, -1);
        GuiManager.gui.OpenWindow(6);
    }

    public override void RefreshCellView()
    {
        // dataIndex selects this cell's row in the window's battleReports list. messageWindow must
        // already have been set by an earlier Populate call, or this line has no window to read
        // from.
        var data = this.messageWindow.scrollManager.battleReports[this.dataIndex];
        Populate(data, this.messageWindow);
    }
}
