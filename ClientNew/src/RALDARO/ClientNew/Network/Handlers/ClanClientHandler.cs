/*
 * Applies clan, map environment, game info and Mabu packets to shared client state. That state is
 * the player's Char.myCharz().clan and role, the panel's myMember list and clans array, the
 * ClanImage catalogue, Panel.vGameInfo and GameScr.mabuPercent. -53 builds the player's clan and
 * replaces the whole member list, while -52 adds, removes or replaces single entries in that list.
 * Most clan handlers finish by calling setTabClans or initTabClans, so the panel redraws from the
 * data they have just stored. Every handler reads fields strictly in the server's order, and
 * sub-type bytes decide which fields follow.
 */
using System;
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Assets.src.g;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.GameplayModes;

namespace RALDARO.ClientNew.Network.Handlers;

/// <summary>
/// Handles clan / environment / game info / Mabu message commands:
///   MSG -53 -> CLAN_INFO
///   MSG -52 -> MEMBER_CLAN
///   MSG -48 -> UPDATE_ENVIRONMENT
///   MSG -47 -> GET_CLAN
///   MSG -46 -> IMAGE_SOURCE
///   MSG   50 -> game info list
///   MSG   51 -> Mabu skill
///   MSG   52 -> Mabu hold / eat / percent
/// </summary>
[Handler("v1", "cmd")]
public class ClanClientHandler
{
	/// <summary>
	/// Intercepts -53: sends the character's clan information (if in a clan).
	/// </summary>
	[Route("MSG", "/-53")]
	public void HandleCmd_Minus53(RaldaroClientTransport client, CmdModel packet)
	{
		InfoDlg.hide();
		bool flag = false;
		int num = packet.Read<int>();
		// A clan id of -1 means the player has no clan. The clan, clan messages and both member
		// lists are cleared, and the method returns before any other field is read.
		if (num == -1)
		{
			flag = true;
			Char.myCharz().clan = null;
			ClanMessage.vMessage.removeAllElements();
			GameCanvas.panel.member?.removeAllElements();
			GameCanvas.panel.myMember?.removeAllElements();
			if (GameCanvas.currentScreen == GameScr.gI())
			{
				GameCanvas.panel.setTabClans();
			}
			return;
		}
		GameCanvas.panel.tabIcon = null;
		// An existing Clan object is reused and its fields overwritten; a new one is created only
		// when the player has none.
		if (Char.myCharz().clan == null)
		{
			Char.myCharz().clan = new Clan();
		}
		Char.myCharz().clan.ID = num;
		Char.myCharz().clan.name = packet.ReadString();
		Char.myCharz().clan.slogan = packet.ReadString();
		Char.myCharz().clan.imgID = packet.Read<short>();
		Char.myCharz().clan.totalExp = packet.ReadString();
		Char.myCharz().clan.leaderName = packet.ReadString();
		Char.myCharz().clan.currMember = packet.Read<short>();
		Char.myCharz().clan.maxMember = packet.Read<short>();
		// The role byte sits between maxMember and clanPoint in the stream, but it is stored on
		// the character, not the clan.
		Char.myCharz().role = packet.Read<sbyte>();
		Char.myCharz().clan.clanPoint = packet.Read<int>();
		Char.myCharz().clan.level = packet.Read<short>();
		// The member list is replaced rather than cleared, and it is filled with exactly
		// currMember entries taken from the packet.
		GameCanvas.panel.myMember = new MyVector();
		for (int i = 0; i < Char.myCharz().clan.currMember; i++)
		{
			Member member = new Member();
			member.ID = packet.Read<int>();
			member.head = packet.Read<short>();
			member.headICON = packet.Read<short>();
			member.leg = packet.Read<short>();
			member.body = packet.Read<short>();
			member.name = packet.ReadString();
			member.role = packet.Read<sbyte>();
			string text = packet.ReadString();
			// The exp string is shown as a formatted number if it parses as a long, for example
			// "1500000"; otherwise it is treated as text to localize.
			member.exp = ((!long.TryParse(text, out var result)) ? LocalizationBridge.Resolve(text) : Res.formatNumber(result));
			member.donate = packet.Read<int>();
			member.receive_donate = packet.Read<int>();
			member.clanPoint = packet.Read<int>();
			member.curClanPoint = packet.Read<int>();
			// The join time arrives as an int and is turned into a display date by
			// NinjaUtil.getDate.
			member.joinTime = NinjaUtil.getDate(packet.Read<int>());
			GameCanvas.panel.myMember.addElement(member);
		}
		// A byte count of clan messages follows the members, and each one is read by
		// ClientPacketHelper.ReadClanMsg.
		int num2 = packet.Read<byte>();
		for (int j = 0; j < num2; j++)
		{
			ClientPacketHelper.ReadClanMsg(packet, -1);
		}
		// The clan tab is rebuilt only when the panel is in search, member view or message mode.
		if ((GameCanvas.panel.isSearchClan || GameCanvas.panel.isViewMember || GameCanvas.panel.isMessage) | flag)
		{
			GameCanvas.panel.setTabClans();
		}
	}

	/// <summary>
	/// Intercepts type -52: clan/member manipulation.
	/// </summary>
	[Route("MSG", "/-52")]
	public void HandleCmd_Minus52(RaldaroClientTransport client, CmdModel packet)
	{
		sbyte num = packet.Read<sbyte>();
		// Sub-type 0 adds a member. Its layout matches a -53 member entry except that it has no
		// curClanPoint field.
		if (num == 0)
		{
			Member member = new Member();
			member.ID = packet.Read<int>();
			member.head = packet.Read<short>();
			member.headICON = packet.Read<short>();
			member.leg = packet.Read<short>();
			member.body = packet.Read<short>();
			member.name = packet.ReadString();
			member.role = packet.Read<sbyte>();
			string text = packet.ReadString();
			member.exp = ((!long.TryParse(text, out var result)) ? LocalizationBridge.Resolve(text) : Res.formatNumber(result));
			member.donate = packet.Read<int>();
			member.receive_donate = packet.Read<int>();
			member.clanPoint = packet.Read<int>();
			member.joinTime = NinjaUtil.getDate(packet.Read<int>());
			if (GameCanvas.panel.myMember == null)
			{
				GameCanvas.panel.myMember = new MyVector();
			}
			GameCanvas.panel.myMember.addElement(member);
			GameCanvas.panel.initTabClans();
			return;
		}
		if (num == 1)
		{
			// Sub-type 1 removes the member at an sbyte index and shrinks the panel's list length
			// to match.
			GameCanvas.panel.myMember.removeElementAt(packet.Read<sbyte>());
			GameCanvas.panel.currentListLength--;
			GameCanvas.panel.initTabClans();
			return;
		}
		if (num == 2)
		{
			Member member2 = new Member();
			member2.ID = packet.Read<int>();
			member2.head = packet.Read<short>();
			member2.headICON = packet.Read<short>();
			member2.leg = packet.Read<short>();
			member2.body = packet.Read<short>();
			member2.name = packet.ReadString();
			member2.role = packet.Read<sbyte>();
			// Unlike sub-type 0, the exp string is stored as sent, without number formatting or
			// localization.
			member2.exp = packet.ReadString();
			member2.donate = packet.Read<int>();
			member2.receive_donate = packet.Read<int>();
			member2.clanPoint = packet.Read<int>();
			member2.joinTime = NinjaUtil.getDate(packet.Read<int>());
			// The first member with a matching ID is replaced at the same index, so the list order
			// stays stable. If no ID matches, the update is discarded, and the panel is not
			// redrawn for this sub-type.
			for (int i = 0; i < GameCanvas.panel.myMember.size(); i++)
			{
				Member member3 = (Member)GameCanvas.panel.myMember.elementAt(i);
				if (member3.ID == member2.ID)
				{
					// If the updated member is the player, the player's own role is changed too.
					if (Char.myCharz().charID == member2.ID)
					{
						Char.myCharz().role = member2.role;
					}
					GameCanvas.panel.myMember.removeElement(member3);
					GameCanvas.panel.myMember.insertElementAt(member2, i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Intercepts -48: map environment updates (key/value environment parameters).
	/// </summary>
	[Route("MSG", "/-48")]
	public void HandleCmd_Minus48(RaldaroClientTransport client, CmdModel packet)
	{
        try
        {
            // A short count gives the number of key/value string pairs, and each pair is applied
            // by ClientPacketHelper.KeyValueAction. An exception is logged and skips any pairs not
            // yet applied.
            short num = packet.Read<short>();
            for (int i = 0; i < num; i++)
            {
                string key = packet.ReadString();
                string value = packet.ReadString();
                ClientPacketHelper.KeyValueAction(key, value);
            }
        }
        catch (Exception ex)
        {
            RALDARO.ClientNew.Infrastructure.Collections.Res.err("[UPDATE_ENVIRONMENT] " + ex.Message);
        }
    }

	/// <summary>
	/// Intercepts -47: result of searching for a clan on the panel.
	/// </summary>
	[Route("MSG", "/-47")]
	public void HandleCmd_Minus47(RaldaroClientTransport client, CmdModel packet)
	{
		InfoDlg.hide();
		sbyte b = packet.Read<sbyte>();
		// A count of 0 shows the "cannot find clan" report and clears the results. Otherwise an
		// array of exactly that many clans is read.
		if (b == 0)
		{
			GameCanvas.panel.clanReport = mResources.cannot_find_clan;
			GameCanvas.panel.clans = null;
		}
		else
		{
			GameCanvas.panel.clans = new Clan[b];
			for (int i = 0; i < GameCanvas.panel.clans.Length; i++)
			{
				GameCanvas.panel.clans[i] = new Clan();
				GameCanvas.panel.clans[i].ID = packet.Read<int>();
				GameCanvas.panel.clans[i].name = packet.ReadString();
				GameCanvas.panel.clans[i].slogan = packet.ReadString();
				GameCanvas.panel.clans[i].imgID = packet.Read<short>();
				GameCanvas.panel.clans[i].totalExp = packet.ReadString();
				GameCanvas.panel.clans[i].leaderName = packet.ReadString();
				GameCanvas.panel.clans[i].currMember = packet.Read<short>();
				GameCanvas.panel.clans[i].maxMember = packet.Read<short>();
				GameCanvas.panel.clans[i].date = packet.Read<int>();
			}
		}
		// The panel is switched into search-result mode before the clan tab is rebuilt.
		GameCanvas.panel.isSearchClan = true;
		GameCanvas.panel.isViewMember = false;
		GameCanvas.panel.isMessage = false;
		GameCanvas.panel.initTabClans();
	}

	/// <summary>
	/// Intercepts -46: clan icon / logo updates.
	/// </summary>
	[Route("MSG", "/-46")]
	public void HandleCmd_Minus46(RaldaroClientTransport client, CmdModel packet)
	{
		InfoDlg.hide();
		sbyte b = packet.Read<sbyte>();
		// Sub-types 1 and 3 rebuild the clan image catalogue. The list is emptied first; then each
		// image is added if its ID is new, or its name and both prices are updated in place.
		if (b == 1 || b == 3)
		{
			GameCanvas.endDlg();
			ClanImage.vClanImage.removeAllElements();
			int num = packet.Read<byte>();
			for (int i = 0; i < num; i++)
			{
				ClanImage clanImage = new ClanImage();
				clanImage.ID = packet.Read<byte>();
				clanImage.name = LocalizationBridge.Resolve(packet.ReadString());
				clanImage.xu = packet.Read<int>();
				clanImage.luong = packet.Read<int>();
				if (!ClanImage.isExistClanImage(clanImage.ID))
				{
					ClanImage.addClanImage(clanImage);
					continue;
				}
				ClanImage.getClanImage(clanImage.ID).name = clanImage.name;
				ClanImage.getClanImage(clanImage.ID).xu = clanImage.xu;
				ClanImage.getClanImage(clanImage.ID).luong = clanImage.luong;
			}
			if (Char.myCharz().clan != null)
			{
				GameCanvas.panel.changeIcon();
			}
		}
		else if (b == 4)
		{
			// Sub-type 4 updates only the player's own clan icon and slogan.
			Char.myCharz().clan.imgID = packet.Read<byte>();
			Char.myCharz().clan.slogan = packet.ReadString();
		}
	}

	/// <summary>
	/// Intercepts 50: maps GameInfo/Panel.vGameInfo with main/content data.
	/// </summary>
	[Route("MSG", "/50")]
	public void HandleCmd_50(RaldaroClientTransport client, CmdModel packet)
	{
		sbyte b = packet.Read<sbyte>();
		// The game info list is emptied and refilled with exactly the count from the packet.
		Panel.vGameInfo.removeAllElements();
		for (int i = 0; i < b; i++)
		{
			GameInfo gameInfo = new GameInfo();
			gameInfo.id = packet.Read<short>();
			gameInfo.main = packet.ReadString();
			gameInfo.content = packet.ReadString();
			Panel.vGameInfo.addElement(gameInfo);
			// An entry counts as read when the RMS store holds a value other than -1 under its id.
			// For example, id 7 is looked up under the key "7".
			gameInfo.hasRead = Rms.loadRMSInt(gameInfo.id.ToString() ?? "") != -1;
		}
	}

	/// <summary>
	/// Intercepts 51: sets a Mabu character's skill with its targets and their values.
	/// </summary>
	[Route("MSG", "/51")]
	public void HandleCmd_51(RaldaroClientTransport client, CmdModel packet)
	{
		// The char id is cast straight to Mabu. Then come the skill id, start time, a short value
		// and a target count.
		Mabu mabu = (Mabu)GameScr.findCharInMap(packet.Read<int>());
		sbyte skillId = packet.Read<sbyte>();
		short timeStart = packet.Read<short>();
		short num = packet.Read<short>();
		sbyte b = packet.Read<sbyte>();
		Char[] array = new Char[b];
		int[] array2 = new int[b];
		// The two arrays run in parallel: entry i holds a target and the int value for that
		// target. The player's own id resolves to the player; other ids are looked up in the map
		// and give null if the character is not present.
		for (int i = 0; i < b; i++)
		{
			int num2 = packet.Read<int>();
			array[i] = ((num2 != Char.myCharz().charID) ? GameScr.findCharInMap(num2) : Char.myCharz());
			array2[i] = packet.Read<int>();
		}
		mabu.setSkill(skillId, timeStart, num, array, array2);
	}

	/// <summary>
	/// Intercepts 52: Mabu - used for Mabu grab, Mabu drag, Mabu percent, etc.
	/// </summary>
	[Route("MSG", "/52")]
	public void HandleCmd_52(RaldaroClientTransport client, CmdModel packet)
	{
		sbyte b = packet.Read<sbyte>();
		switch (b)
		{
			// Sub-type 3 sets the global Mabu percent; 2 makes the given Mabu eat a target; 0
			// releases a hold and 1 starts one.
			case 3:
				GameScr.mabuPercent = packet.Read<sbyte>();
				break;
			case 2:
				{
					int num3 = packet.Read<int>();
					int num4 = packet.Read<int>();
					((Mabu)GameScr.findCharInMap(num3)).eat(num4);
					break;
				}
			case 0:
				{
					int num = packet.Read<int>();
					if (num == Char.myCharz().charID)
					{
						Char.myCharz().setMabuHold(holding: false);
					}
					else
					{
						GameScr.findCharInMap(num)?.setMabuHold(holding: false);
					}
					break;
				}
			case 1:
				{
					// For a hold, a new cx and cy follow the id. If the held character is not in
					// the map, those two shorts are left unread.
					int num2 = packet.Read<int>();
					if (num2 == Char.myCharz().charID)
					{
						Char.myCharz().setMabuHold(holding: true);
						Char.myCharz().cx = packet.Read<short>();
						Char.myCharz().cy = packet.Read<short>();
					}
					else
					{
						Char @char = GameScr.findCharInMap(num2);
						if (@char != null)
						{
							@char.setMabuHold(holding: true);
							@char.cx = packet.Read<short>();
							@char.cy = packet.Read<short>();
						}
					}
					break;
				}
		}
	}
}
