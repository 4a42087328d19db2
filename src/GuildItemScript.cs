/*
 * Fills one scroller row for a guild and handles clicks on it. Populate writes the name, era,
 * member count and rank. It starts an asynchronous flag download, builds the banner, turns on at
 * most one top-three frame and highlights the player's own guild. A click either fetches the guild
 * and hands it to the linked GuildWindowScript's PopulateJoinGuild, or, with no window linked,
 * previews it by id.
 */
using System;
using EnhancedUI.CustomEnhancedScroller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GuildItemScript : CustomEnhancedScrollerCellView, IPointerClickHandler
{
	public Text guildNameText;
	public Image guildEraImage;
	public RawImage guildCountryImage;
	public Text membersText;
	public Text guildRankText;
	public GameObject guildBannerParent;
	public GameObject firstPlaceFrame;
	public GameObject secondPlaceFrame;
	public GameObject thirdPlaceFrame;
	public GameObject background;
	public GameObject greenBackground;

	public GuildWindowScript guildWindow;
	public Guild guild;

	public void Populate (Guild guild, GuildWindowScript guildWindow)
	{
		this.guild = guild;
		this.guildWindow = guildWindow;
		
		guildNameText.text = guild.name;
		guildEraImage.sprite = EraImages.GetSmallAge(guild.newMemberAgeRequirement);
		membersText.text = string.Format("{0}/{1}", guild.membersCount, guild.maxMembers);
		guildRankText.text = guild.sortIndex.ToString();

		guildRankText.resizeTextMaxSize = 45;

		// A country id of 0 is replaced by the fixed id 246 before lookup. The change is written
		// back onto the Guild object itself.
		if (guild.country_id == 0)
		{
			guild.country_id = 246;
		}

		// If no country matches, no download starts and the flag image keeps whatever texture it
		// already had.
		var guildCountry = StaticData.Countries.Find(c => c.id.Equals(guild.country_id));
		if (guildCountry != null)
		{
			ApiService.instance.DownloadTexture(guildCountry.flagUrl, CountryFlagCallback);
		}

		KingdomBannerManager.PopulateKingdomBanner(guildBannerParent, guild.bannerFormIndex, guild.bannerSymbolIndex, guild.bannerColorIndex);

		// Every branch sets all three frames, so a reused cell never keeps a frame from its
		// previous guild. Positions other than 1 to 3 show none.
		if(guild.rankPosition == 1)
		{
			firstPlaceFrame.SetActive(true);
			secondPlaceFrame.SetActive(false);
			thirdPlaceFrame.SetActive(false);
		}
		else if(guild.rankPosition == 2)
		{
			firstPlaceFrame.SetActive(false);
			secondPlaceFrame.SetActive(true);
			thirdPlaceFrame.SetActive(false);
		}
		else if(guild.rankPosition == 3)
		{
			firstPlaceFrame.SetActive(false);
			secondPlaceFrame.SetActive(false);
			thirdPlaceFrame.SetActive(true);
		}
		else
		{
			firstPlaceFrame.SetActive(false);
			secondPlaceFrame.SetActive(false);
			thirdPlaceFrame.SetActive(false);
		}

		// The green background marks the player's own guild; with no guild, every row gets the
		// normal background.
		if (StaticData.MyGuild != null && guild.id == StaticData.MyGuild.id)
		{
			greenBackground.SetActive(true);
			background.SetActive(false);
		}
		else
		{
			greenBackground.SetActive(false);
			background.SetActive(true);
		}
	}

    /// <summary>
    /// The download finishes later, so the texture is applied only if it arrived and the image
    /// still exists. A failed download leaves the image unchanged.
    /// </summary>
    private void CountryFlagCallback(Texture2D avatarTx, string error)
    {
        if (avatarTx != null && guildCountryImage != null)
        {
            guildCountryImage.texture = avatarTx;
        }
        else
        {

        }
    }

	public void OnPointerClick(PointerEventData eventData)
	{
		// When the click comes from the ranking window, that window is flagged not to reset, and 4
		// is stored as the window the guild view was opened from.
		RankingWindow rw = GuiManager.gui.currentWindow as RankingWindow;
		if (rw != null)
		{
			RankingWindow.dontResetWindow = true;
			GuildWindowScript.windowNumItCameFrom = 4;
		}

		if(guildWindow != null)
		{
			//join guild with a button
			ApiService.instance.Call(string.Format("guilds/{0}.json", guild.id), null, guildWindow.PopulateJoinGuild, false);
		}
		else
		{
			//just preview the guild and its score
			GuildWindowScript.PreviewGuild(guild.id);
		}			
	}
}
