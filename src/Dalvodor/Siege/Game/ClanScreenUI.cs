using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The clan screen (MainMenuUI.clanScreen): another clan's members as the server lists them,
	/// and the player's own clan hub.
	/// </summary>
	public class ClanScreenUI : MonoBehaviour
	{
		public PopupHandler clanInfoPopup;
		public TextMeshProUGUI memberCountText;
		public TextMeshProUGUI memberNamesText;
		public ClanHubUI clanHub;

		public ClanInfoPayload clanInfo;

		public void ShowClanInfo(ClanInfoPayload clanInfo)
		{
			this.clanInfo = clanInfo;
			var members = clanInfo.members ?? new System.Collections.Generic.List<ClanMemberInfo>();
			memberCountText.text = members.Count.ToString();
			memberNamesText.text = string.Join("\n", members.ConvertAll(member => member.DisplayName));
			clanInfoPopup.Show();
		}

		public void HideClanInfo()
		{
			clanInfoPopup.Hide();
		}
	}
}
