/*
 * Applies incoming command messages to client state: each handler is bound by its Route key and
 * reads the fields of a CmdModel in a fixed positional order, so the order of Read calls must
 * match the sender's layout exactly. The values go into static screens and singletons such as
 * GameScr, LoginScr, ServerListScreen and Char.myCharz(), and several handlers also persist data
 * through Rms. The largest handler, under the -74 key, runs the resource download sequence.
 * Subtype 0 compares resource versions, 1 starts a download, 2 delivers each file, 4 delivers a
 * single tile, and 3 finishes the download and reloads assets.
 */
using System;
using System.Buffers;
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Globalization;
using RALDARO.ClientNew.GameplayModes;
using RALDARO.ClientNew.GameplayModels;
using RALDARO.ClientNew.Infrastructure.Assets;
using RALDARO.ClientNew.Infrastructure.Graphics;
using RALDARO.ClientNew.Infrastructure.Collections;
using RALDARO.ClientNew.Infrastructure.Audio;
using RALDARO.ClientNew.Infrastructure.Compatibility;
using RALDARO.ClientNew.GameplayData;
using RALDARO.ClientNew.GameplayModels.Dungeon.Screen;
using RALDARO.ClientNew.GameplayModels.BossEvent.Screen;
using RALDARO.ClientNew.GameplayModels.PokeWorld.Screen;
using RALDARO.ClientNew.GameplayScreens.Character.UI;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;
using RALDARO.ClientNew.Presentation.UI;
using RALDARO.ClientNew.Localization;
using ElleVia.NetCoreServer.Transport.Core;

namespace RALDARO.ClientNew.Network.Handlers
{
	/// <summary>
	/// Handler for authentication and login-related commands
	/// </summary>
	[Handler("v1", "cmd")]
	public class AuthClientHandler
	{
		/// <summary>
		/// Subtype 0 reads a signed-byte count, that many shorts, a flag, an int time and a short,
		/// then sets up CrackBallScr. Subtype 1 reads a count and its shorts and passes them to
		/// DoneCrackBallScr. Any other subtype reads nothing further.
		/// </summary>
		[Route("MSG", "/-127")]
		public void HandleCmd_Minus127(RaldaroClientTransport client, CmdModel packet)
		{
			sbyte b = packet.Read<sbyte>();
			if (b == 0)
			{
				sbyte b2 = packet.Read<sbyte>();
				// The array is sized from a signed byte, so the list holds at most 127 entries,
				// and the loop must consume exactly that many shorts before the trailing fields
				// can be read.
				short[] array = new short[b2];
				for (int i = 0; i < b2; i++)
				{
					array[i] = packet.Read<short>();
				}
				sbyte isBa = packet.Read<sbyte>();
				int clanBallTime = packet.Read<int>();
				short num = packet.Read<short>();
				// isBa arrives as sbyte and is cast to byte, so a negative value such as -1
				// reaches SetCrackBallScr as 255.
				CrackBallScr.gI().SetCrackBallScr(array, (byte)isBa, clanBallTime, num);
			}
			else if (b == 1)
			{
				sbyte b3 = packet.Read<sbyte>();
				short[] array2 = new short[b3];
				for (int j = 0; j < b3; j++)
				{
					array2[j] = packet.Read<short>();
				}
				CrackBallScr.gI().DoneCrackBallScr(array2);
			}
		}

		[Route("MSG", "/-125")]
		public void HandleCmd_Minus125(RaldaroClientTransport client, CmdModel packet)
		{
			// Hides the chat field, then builds an input dialog from a title resolved through
			// LocalizationBridge and a field count.
			ChatTextField.gI().isShow = false;
			string str = LocalizationBridge.Resolve(packet.ReadString());
			sbyte ninput = packet.Read<sbyte>();
			Assets.src.g.ClientInput.gI().setInput(ninput, str);
			// The loop indexes tf[j] for every j below ninput, so it relies on setInput having
			// prepared that many fields. Each field's name is also resolved through
			// LocalizationBridge.
			for (int j = 0; j < (int)ninput; j++)
			{
				Assets.src.g.ClientInput.gI().tf[j].name = LocalizationBridge.Resolve(packet.ReadString());
				sbyte b = packet.Read<sbyte>();
				// Type code 0 means numeric, 1 means any text and 2 means password. Any other code
				// leaves the field's type as it already was, but its byte has still been consumed.
				if (b == 0)
				{
					Assets.src.g.ClientInput.gI().tf[j].setIputType(TField.INPUT_TYPE_NUMERIC);
				}
				else if (b == 1)
				{
					Assets.src.g.ClientInput.gI().tf[j].setIputType(TField.INPUT_TYPE_ANY);
				}
				else if (b == 2)
				{
					Assets.src.g.ClientInput.gI().tf[j].setIputType(TField.INPUT_TYPE_PASSWORD);
				}
			}
		}

		[Route("MSG", "/-122")]
		public void HandleCmd_Minus122(RaldaroClientTransport client, CmdModel packet)
		{
			// The NPC is looked up by a short id and its duahau array is rebuilt from a
			// signed-byte count of shorts, each widened to int.
			Npc npc = GameScr.findNPCInMap(packet.Read<short>());
			sbyte b = packet.Read<sbyte>();
			npc.duahau = new int[(int)b];
			for (int j = 0; j < (int)b; j++)
			{
				npc.duahau[j] = (int)packet.Read<short>();
			}
			// C# evaluates arguments left to right, so the sbyte status is read before the int,
			// matching the packet order.
			npc.setStatus(packet.Read<sbyte>(), packet.Read<int>());
		}

		[Route("MSG", "/-121")]
		public void HandleCmd_Minus121(RaldaroClientTransport client, CmdModel packet)
		{
			// Stores the milliseconds elapsed since Service.curCheckMap in logMap, then replies at
			// once. The -120 handler below does the same for the controller check.
			Service.logMap = mSystem.currentTimeMillis() - Service.curCheckMap;
			Service.gI().sendCheckMap();
		}

		[Route("MSG", "/-120")]
		public void HandleCmd_Minus120(RaldaroClientTransport client, CmdModel packet)
		{
			Service.logController = mSystem.currentTimeMillis() - Service.curCheckController;
			Service.gI().sendCheckController();
		}

		[Route("MSG", "/-111")]
		public void HandleCmd_Minus111(RaldaroClientTransport client, CmdModel packet)
		{
			// Replaces the whole ImageSource list with num (name, sbyte) pairs, so entries that
			// were not resent are dropped. checkRMS then runs against the new list before saveRMS
			// persists it.
			short num = packet.Read<short>();
			Assets.src.g.ImageSource.vSource = new MyVector();
			for (int j = 0; j < (int)num; j++)
			{
				string str = packet.ReadString();
				sbyte b = packet.Read<sbyte>();
				Assets.src.g.ImageSource.vSource.addElement(new Assets.src.g.ImageSource(str, b));
			}
			Assets.src.g.ImageSource.checkRMS();
			Assets.src.g.ImageSource.saveRMS();
		}

		[Route("MSG", "/-110")]
		public void HandleCmd_Minus110(RaldaroClientTransport client, CmdModel packet)
		{
			// Exchanges stored blobs keyed by the decimal text of an int. With subtype 1, if key
			// 42 has nothing stored, the reply is sendServerData(1, -1, null). Otherwise the reply
			// echoes 42 with the bytes. Subtype 0 stores num3 bytes under the key. Other subtypes
			// do nothing.
			sbyte b = packet.Read<sbyte>();
			if (b == 1)
			{
				int num = packet.Read<int>();
				byte[] data = Rms.loadRMS(num.ToString() + string.Empty);
				Service.gI().sendServerData(1, (data == null) ? (-1) : num, data);
				return;
			}
			if (b == 0)
			{
				int num2 = packet.Read<int>();
				short num3 = packet.Read<short>();
				byte[] array = packet.ReadBytes(num3).ToArray();
				Rms.saveRMS(num2.ToString() + string.Empty, array);
			}
		}

		[Route("MSG", "/-101")]
		public void HandleCmd_Minus101(RaldaroClientTransport client, CmdModel packet)
		{
			// Clears the login fields and reconnects first, then saves the user name sent in the
			// packet under "userAo" plus the selected server index. It then logs in with that name
			// and an empty password.
			GameCanvas.loginScr.isLogin2 = true;
			GameCanvas.loginScr.tfUser.setText(string.Empty);
			GameCanvas.loginScr.tfPass.setText(string.Empty);
			GameCanvas.connect();
			string user = packet.ReadString();
			Rms.saveRMSString("userAo" + ServerListScreen.ipSelect.ToString(), user);
			Service.gI().setClientType();
			Service.gI().login(user, string.Empty, GameMidlet.VERSION, 1);
		}

		[Route("MSG", "/-87")]
		public void HandleCmd_Minus87(RaldaroClientTransport client, CmdModel packet)
		{
			// The version byte is followed by five byte arrays in a fixed order: dart, arrow,
			// effect, part and skill. "NRdata" is deleted, and the version is kept as one byte, so
			// an sbyte of -1 is stored as 255.
			GameScr.vcData = packet.Read<sbyte>();
			Rms.saveRMS("NR_dart", packet.ReadByteArray().ToArray());
			Rms.saveRMS("NR_arrow", packet.ReadByteArray().ToArray());
			Rms.saveRMS("NR_effect", packet.ReadByteArray().ToArray());
			Rms.saveRMS("NR_part", packet.ReadByteArray().ToArray());
			Rms.saveRMS("NR_skill", packet.ReadByteArray().ToArray());
			Rms.DeleteStorage("NRdata");
			Rms.saveRMS("NRdataVersion", new byte[]
			{
				(byte)GameScr.vcData
			});
			LoginScr.isUpdateData = false;
			// When all data is already loaded, the handler only records the new version. Otherwise
			// the data is parsed and clientOk is sent only when all four vs/vc version pairs
			// match. If any pair differs, nothing more happens here.
			if (GameScr.isLoadAllData)
			{
				GameScr.vsData = GameScr.vcData;
				return;
			}
			if (GameScr.vsData == GameScr.vcData && GameScr.vsMap == GameScr.vcMap && GameScr.vsSkill == GameScr.vcSkill && GameScr.vsItem == GameScr.vcItem)
			{
				GameScr.gI().readPart();
				GameScr.gI().readDart();
				GameScr.gI().readEfect();
				GameScr.gI().readArrow();
				GameScr.gI().readSkill();
				Service.gI().clientOk();
			}
		}

		[Route("MSG", "/-74")]
		public void HandleCmd_Minus74(RaldaroClientTransport client, CmdModel packet)
		{
			// While stopDownload is set, every -74 message is ignored, and its payload is never
			// read.
			if (ServerListScreen.stopDownload)
			{
				return;
			}
			// When resources do not come from the server, the payload is not read. Resource
			// request 3 is sent and a fresh LoginScr is shown, with automatic login flagged when a
			// saved "acc" or a per-server "userAo" entry exists.
			if (!GameCanvas.isGetResourceFromServer())
			{
				Service.gI().getResource(3, null);
				SplashScr.imgLogo = null;
				if (Rms.loadRMSString("acc") != null || Rms.loadRMSString("userAo" + ServerListScreen.ipSelect.ToString()) != null)
				{
					LoginScr.isContinueToLogin = true;
				}
				GameCanvas.loginScr = new LoginScr();
				GameCanvas.loginScr.switchToMe();
				return;
			}
			sbyte b = packet.Read<sbyte>();
			if (b == 0)
			{
				// An empty or missing "ResVersion" becomes -1, which always counts as a mismatch.
				// For example, a stored value of 12 against a sent 13 opens the download screen
				// through show2. A stored 13 instead switches to the server screen with loadScreen
				// set.
				int num = packet.Read<int>();
				string a = Rms.loadRMSString("ResVersion");
				int num2 = string.IsNullOrEmpty(a) ? (-1) : int.Parse(a);
				if (client.IsConnected)
				{
					if (num2 == -1 || num2 != num)
					{
						// Screen changes are skipped while the splash screen is showing, until
						// GameCanvas.IsBootstrapReady reports true. The same guard is repeated in
						// the branches below.
						if (!(GameCanvas.currentScreen is SplashScr) || GameCanvas.IsBootstrapReady())
						{
							GameCanvas.serverScreen.show2();
						}
					}
					else
					{
						SplashScr.imgLogo = null;
						ServerListScreen.loadScreen = true;
						if (GameCanvas.currentScreen != GameCanvas.loginScr && (!(GameCanvas.currentScreen is SplashScr) || GameCanvas.IsBootstrapReady()) && (!(GameCanvas.currentScreen is SplashScr) || GameCanvas.IsBootstrapReady()))
						{
							GameCanvas.serverScreen.switchToMe();
						}
					}
				}
				else
				{
					// When the transport is not connected, the handler disconnects, turns off
					// auto-connect, sets countDieConnect to 1000 and falls back to the server
					// list.
					client.Disconnect();
					ServerListScreen.loadScreen = true;
					ServerListScreen.isAutoConect = false;
					ServerListScreen.countDieConnect = 1000;
					if (!(GameCanvas.currentScreen is SplashScr) || GameCanvas.IsBootstrapReady())
					{
						GameCanvas.serverScreen.switchToMe();
					}
				}
				return;
			}
			if (b == 1)
			{
				// Starts a download. nBig is the total file count that later drives the
				// percentage, and resource request 2 asks for the files.
				CmdModel.isLoadingData = true;
				ServerListScreen.strWait = mResources.downloading_data;
				ServerListScreen.nBig = packet.Read<short>();
				Service.gI().getResource(2, null);
				return;
			}
			if (b == 2)
			{
				try
				{
					// The RMS key is "x", then the zoom level, then the last path segment. For
					// example, "/data/img/a.png" at zoom 2 gives "x2a.png".
					string str = packet.ReadString();
					string[] array = Res.split(str, "/", 0);
					string key = "x" + mGraphics.zoomLevel + array[array.Length - 1];
					byte[] array2 = packet.ReadByteArray().ToArray();
					if (ServerListScreen.isGetData && ServerListScreen.nBig > 0)
					{
						CmdModel.isLoadingData = true;
						GameCanvas.endDlg();
						ServerListScreen.demPercent++;
						// This is integer percent progress. The third of 40 files gives 3*100/40 =
						// 7. The nBig > 0 test keeps the division from running with a zero
						// divisor.
						ServerListScreen.percent = ServerListScreen.demPercent * 100 / ServerListScreen.nBig;
					}

					// Write raw bytes to external cache path.
					try
					{
						string cacheRoot       = Godot.ProjectSettings.GlobalizePath("user://resources_cache");
						string srvRel          = str.TrimStart('/');                  // e.g. "data/cache/theme.json"
						// Both paths are made absolute so that ".." segments collapse. The
						// relative path is then rejected when it is the root itself ("."), climbs
						// out through "..", or is rooted elsewhere. The throw lands in the inner
						// catch below.
						string rootFull        = System.IO.Path.GetFullPath(cacheRoot);
						string dstAbs          = System.IO.Path.GetFullPath(System.IO.Path.Combine(rootFull, srvRel));
						string relToRoot       = System.IO.Path.GetRelativePath(rootFull, dstAbs);
						if (relToRoot == "." || relToRoot == ".." || relToRoot.StartsWith(".." + System.IO.Path.DirectorySeparatorChar) || System.IO.Path.IsPathRooted(relToRoot))
							throw new System.IO.IOException("Resource path is outside the cache folder");
						string dstDir          = System.IO.Path.GetDirectoryName(dstAbs);
						if (!string.IsNullOrEmpty(dstDir) && !System.IO.Directory.Exists(dstDir))
							System.IO.Directory.CreateDirectory(dstDir);
						System.IO.File.WriteAllBytes(dstAbs, array2);
						Infrastructure.GodotAdapters.Resources.InvalidateCache();

						// Reload live-tunable configs from the updated external path.
						if (srvRel.EndsWith("theme.json", StringComparison.OrdinalIgnoreCase))
						{
							UITheme.LoadTheme();
						}
						else if (srvRel.EndsWith("events.json", StringComparison.OrdinalIgnoreCase))
						{
							GameCanvas.loadWorldEventsConfig(true);
						}
						else if (srvRel.EndsWith("skills.json", StringComparison.OrdinalIgnoreCase))
						{
							SkillConfigManager.LoadConfig(forceReload: true);
						}
						else if (srvRel.EndsWith("i18n.json", StringComparison.OrdinalIgnoreCase))
						{
							LocalizationBridge.LoadFromJson(dstAbs);
						}
						else if (srvRel.Contains("logo1E"))
						{
							GraphicsMode.imgLogo = mSystem.loadImage("/mainImage/logo1E.png");
						}
						else if (srvRel.Contains("loading_bg"))
						{
							GameCanvas.imgLoadingBg = GameCanvas.loadImage("/mainImage/loading_bg.png");
						}
						else if (srvRel.Contains("myTexture2df"))
						{
							GameCanvas.imgShuriken = GameCanvas.loadImage("/mainImage/myTexture2df.png");
						}
						else if (srvRel.Contains("btn0left"))
						{
							Command.btn0left = Command.btn1left = GameCanvas.loadImage("/mainImage/btn0left.png");
						}
						else if (srvRel.Contains("btn0mid"))
						{
							Command.btn0mid = Command.btn1mid = GameCanvas.loadImage("/mainImage/btn0mid.png");
						}
						else if (srvRel.Contains("btn0right"))
						{
							Command.btn0right = Command.btn1right = GameCanvas.loadImage("/mainImage/btn0right.png");
						}
						else if (srvRel.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase))
						{
							// Any .ttf file re-initialises the fonts and resets
							// GraphicsMode.DrawFont to tahoma_7.
							mFont.init();
							GraphicsMode.DrawFont = mFont.tahoma_7;
						}
						else if (srvRel.Contains("lineColor"))
						{
							GameScr.frBarLoad0 = GameCanvas.loadImage("/mainImage/myTexture2dlineColor20.png");
							GameScr.frBarLoad1 = GameCanvas.loadImage("/mainImage/myTexture2dlineColor21.png");
							GameScr.frBarLoad2 = GameCanvas.loadImage("/mainImage/myTexture2dlineColor22.png");
							GameScr.frBarLoad20 = GameCanvas.loadImage("/mainImage/myTexture2dlineColor00.png");
							GameScr.frBarLoad21 = GameCanvas.loadImage("/mainImage/myTexture2dlineColor01.png");
							GameScr.frBarLoad22 = GameCanvas.loadImage("/mainImage/myTexture2dlineColor02.png");
						}
						else if (srvRel.Contains("imgPopup") || srvRel.Contains("bd3"))
						{
							PopUp.loadBg();
						}
						else if (srvRel.Contains("bd0") || srvRel.Contains("bd1") || srvRel.Contains("bd2"))
						{
							GameCanvas.loadBorder();
						}
						else if (srvRel.EndsWith("new.png", StringComparison.OrdinalIgnoreCase))
						{
							Panel.imgNew = GameCanvas.loadImage("/mainImage/new.png");
						}
						else if (srvRel.Contains("myTexture2dtf"))
						{
							TField.imgTf = GameCanvas.loadImage("/mainImage/myTexture2dtf.png");
						}
					}
					catch (Exception ex) { Godot.GD.PrintErr($"[AuthClientHandler] Cache write error: {str} -> {ex.Message}"); }

					// The data is saved under the zoom-prefixed key whatever happened to the cache
					// write. A failure while reading the packet or saving to RMS instead reaches
					// the outer catch, which shows the restart dialog.
					Rms.saveRMS(key, array2);
				}
				catch (Exception) { GameCanvas.startOK(mResources.pls_restart_game_error, 8885, null); }
				return;
			}
			if (b == 4)
			{
				// Single tile image sent by the server
				int tileIdx = packet.Read<int>();
				byte[] tileData = packet.ReadByteArray().ToArray();
				try
				{
					string tileDir = System.IO.Path.Combine(Godot.ProjectSettings.GlobalizePath("user://resources_cache"), "t");
					if (!System.IO.Directory.Exists(tileDir))
						System.IO.Directory.CreateDirectory(tileDir);
					string tilePath = System.IO.Path.Combine(tileDir, $"{tileIdx}.png");
					System.IO.File.WriteAllBytes(tilePath, tileData);
					Infrastructure.GodotAdapters.Resources.InvalidateCache();
					TileMap.OnTileDownloaded(tileIdx);
				}
				catch (Exception ex2) { Godot.GD.PrintErr($"[AuthClientHandler] Lazy tile {tileIdx} save error: {ex2.Message}"); }
				return;
			}
			if (b == 3)
			{
				// Finishes a download. Storing the sent version as "ResVersion" lets the next
				// version check match and skip the download.
				CmdModel.isLoadingData = false;
				int liveVersion = packet.Read<int>();
				Rms.saveRMSString("ResVersion", liveVersion.ToString() + string.Empty);
				Service.gI().getResource(3, null);
				GameCanvas.endDlg();
				SplashScr.imgLogo = null;
				try
				{
					// Errors from loading sound for the current map are swallowed so that the
					// finishing steps below still run.
					if (GameCanvas.isPlaySound)
					{
						SoundMn.gI().loadSound(TileMap.mapID);
					}
				}
				catch
				{
				}
				mSystem.gcc();
				ServerListScreen.bigOk = true;
				ServerListScreen.loadScreen = true;
				GameCanvas.ReloadAllAssets();
				// Language resources are loaded only when mResources.playNew is still empty.
				if (string.IsNullOrEmpty(mResources.playNew))
				{
					mResources.loadLanguague();
				}
				if (GameCanvas.currentScreen != GameCanvas.loginScr && (!(GameCanvas.currentScreen is SplashScr) || GameCanvas.IsBootstrapReady()))
				{
					GameCanvas.serverScreen.switchToMe();
				}
			}
		}

		[Route("MSG", "/-36")]
		public void HandleCmd_Minus36(RaldaroClientTransport client, CmdModel packet)
		{
			// Subtype 0 rebuilds the whole bag. Subtype 2 updates one slot. Every other subtype is
			// ignored.
			sbyte b = packet.Read<sbyte>();
			if (b == 0)
			{
				int num = (int)packet.Read<short>();
				Char.myCharz().arrItemBag = new Item[num];
				// hpPotion is reset here and then summed over every item of template type 6 in the
				// new bag.
				GameScr.hpPotion = 0;
				for (int j = 0; j < num; j++)
				{
					short num2 = packet.Read<short>();
					// A template id of -1 marks an empty slot. That slot stays null and has no
					// further fields in the packet.
					if (num2 != -1)
					{
						Char.myCharz().arrItemBag[j] = new Item();
						Char.myCharz().arrItemBag[j].template = ItemTemplates.get(num2);
						Char.myCharz().arrItemBag[j].quantity = packet.Read<int>();
						Char.myCharz().arrItemBag[j].info = packet.ReadString();
						Char.myCharz().arrItemBag[j].content = packet.ReadString();
						Char.myCharz().arrItemBag[j].indexUI = j;
						// The option count is an unsigned byte. The comparison from
						// GameCanvas.panel is computed only for items that have options.
						int num3 = (int)packet.Read<byte>();
						if (num3 != 0)
						{
							Char.myCharz().arrItemBag[j].itemOption = new ItemOption[num3];
							for (int k = 0; k < Char.myCharz().arrItemBag[j].itemOption.Length; k++)
							{
								Char.myCharz().arrItemBag[j].itemOption[k] = ItemOption.ReadPacket(packet);
							}
							Char.myCharz().arrItemBag[j].compare = GameCanvas.panel.getCompare(Char.myCharz().arrItemBag[j]);
						}
						if (Char.myCharz().arrItemBag[j].template.type == 6)
						{
							GameScr.hpPotion += Char.myCharz().arrItemBag[j].quantity;
						}
					}
				}
				return;
			}
			if (b != 2)
			{
				return;
			}
			sbyte b2 = packet.Read<sbyte>();
			int num4 = packet.Read<int>();
			// The slot index is a signed byte from the packet. For a type 6 item, only decreases
			// adjust hpPotion: going from 5 to 2 subtracts 3, while an increase adds nothing.
			int quantity = Char.myCharz().arrItemBag[b2].quantity;
			Char.myCharz().arrItemBag[b2].quantity = num4;
			if (Char.myCharz().arrItemBag[b2].quantity < quantity && Char.myCharz().arrItemBag[b2].template.type == 6)
			{
				GameScr.hpPotion -= quantity - Char.myCharz().arrItemBag[b2].quantity;
			}
			// A quantity of zero empties the slot by setting it to null.
			if (Char.myCharz().arrItemBag[b2].quantity == 0)
			{
				Char.myCharz().arrItemBag[b2] = null;
			}
		}

		[Route("MSG", "/-29")]
		public void HandleCmd_Minus29(RaldaroClientTransport client, CmdModel packet)
		{
			// Server sends: byte subtype + state data.
			// Only subtype 2 (link-default config sync) is handled here.
			sbyte subtype = packet.Read<sbyte>();
			if (subtype != 2) return;

			// The new default link refreshes the server list and the server screen's commands. The
			// screen is re-entered only if it is currently showing.
			ServerListScreen.linkDefault = packet.ReadString();
			ServerListScreen.getServerList(ServerListScreen.linkDefault);
			GameCanvas.serverScreen?.initCommand();
			if ((GameCanvas.serverScr != null) && (GameCanvas.currentScreen == GameCanvas.serverScr))
			{
				GameCanvas.serverScr.switchToMe();
			}
			// The saved index is kept only if it fits nameServer. For example, a saved 5 with
			// three servers falls back to 0.
			int savedSelect = Rms.loadRMSInt("svselect");
			if (savedSelect >= 0 && ServerListScreen.nameServer != null && savedSelect < ServerListScreen.nameServer.Length)
				ServerListScreen.ipSelect = savedSelect;
			else
				ServerListScreen.ipSelect = 0;
			if (ServerListScreen.nameServer != null && ServerListScreen.ipSelect >= 0 && ServerListScreen.ipSelect < ServerListScreen.nameServer.Length)
				LoginScr.serverName = ServerListScreen.nameServer[ServerListScreen.ipSelect];
			// The last two bytes are optional. They are read only when at least two bytes remain,
			// so shorter packets from older senders still parse.
			if (packet.RemainingBytes >= 2)
			{
				Panel.CanNapTien = packet.Read<sbyte>() == 1;
				sbyte val = packet.Read<sbyte>();
				Rms.saveRMSInt("AdminLink", val);
			}
		}

		[Route("MSG", "/0")]
		public void HandleCmd_0(RaldaroClientTransport client, CmdModel packet)
		{
			// Reads a signed-byte count of characters, each with an id, a name, three shorts and a
			// long, and only then switches screens so that the data is ready.
			sbyte b = packet.Read<sbyte>();
			ChooseCharScr.playerData = new PlayerData[(int)b];
			for (int i = 0; i < (int)b; i++)
			{
				int charId = packet.Read<int>();
				string text = packet.ReadString();
				short num = packet.Read<short>();
				short num2 = packet.Read<short>();
				short num3 = packet.Read<short>();
				long num4 = packet.Read<long>();
				ChooseCharScr.playerData[i] = new PlayerData(charId, text, num, num2, num3, num4);
			}
			GameCanvas.chooseCharScr.switchToMe();
			GameCanvas.chooseCharScr.updateChooseCharacter((byte)b);
		}

		[Route("MSG", "/2")]
		public void HandleCmd_2(RaldaroClientTransport client, CmdModel packet)
		{
			// Carries no payload. It clears the loading and logging-in flags and opens the
			// character creation screen, running initSelectChar only when not all data is loaded.
			Char.isLoadingMap = false;
			LoginScr.isLoggingIn = false;
			if (!GameScr.isLoadAllData)
			{
				GameScr.gI().initSelectChar();
			}
			BgItem.clearHashTable();
			GameCanvas.endDlg();
			CreateCharScr.isCreateChar = true;
			CreateCharScr.gI().switchToMe();
		}

		[Route("MSG", "/20")]
		public void HandleCmd_20(RaldaroClientTransport client, CmdModel packet)
		{
			// Only a first byte of 0 is handled, so b is always 0 where it is passed into
			// InfoPhuBan below.
			sbyte b = packet.Read<sbyte>();
			if (b != 0)
			{
				return;
			}
			sbyte b2 = packet.Read<sbyte>();
			// Action 0 creates the info, 1 updates points, 2 ends it with an effect, 4 updates
			// life and 5 updates time. Action 3 and other values are ignored. Updates that arrive
			// when no info exists are read and dropped.
			if (b2 == 0)
			{
				short num = packet.Read<short>();
				string text = packet.ReadString();
				string text2 = packet.ReadString();
				int num2 = packet.Read<int>();
				short num3 = packet.Read<short>();
				int num4 = (int)packet.Read<sbyte>();
				GameScr.phuban_Info = new InfoPhuBan(b, num, text, text2, num2, num3);
				GameScr.phuban_Info.maxLife = num4;
				GameScr.phuban_Info.updateLife(b, 0, 0);
				return;
			}
			if (b2 == 1)
			{
				int num5 = packet.Read<int>();
				int num6 = packet.Read<int>();
				InfoPhuBan phuban_Info = GameScr.phuban_Info;
				if (phuban_Info != null)
				{
					phuban_Info.updatePoint(b, num5, num6);
				}
				return;
			}
			if (b2 == 2)
			{
				sbyte b3 = packet.Read<sbyte>();
				short effectId;
				// Result 1 maps to effect 1, result 2 to effect 2 and any other value to effect 0.
				// The info is cleared before the end effect is shown at the screen centre.
				if (b3 == 1)
				{
					effectId = 1;
				}
				else if (b3 == 2)
				{
					effectId = 2;
				}
				else
				{
					effectId = 0;
				}
				GameScr.phuban_Info = null;
				GameScr.addEffectEnd(effectId, -1, 0, GameCanvas.hw, GameCanvas.hh, 0, 0, -1, null);
				return;
			}
			if (b2 == 4)
			{
				int num7 = (int)packet.Read<sbyte>();
				int num8 = (int)packet.Read<sbyte>();
				InfoPhuBan phuban_Info2 = GameScr.phuban_Info;
				if (phuban_Info2 != null)
				{
					phuban_Info2.updateLife(b, num7, num8);
				}
				return;
			}
			if (b2 == 5)
			{
			short time = packet.Read<short>();
			InfoPhuBan phuban_Info3 = GameScr.phuban_Info;
			if (phuban_Info3 == null)
				{
					return;
				}
				phuban_Info3.updateTime(b, time);
			}
		}

		[Route("MSG", "/24")]
		public void HandleCmd_24(RaldaroClientTransport client, CmdModel packet)
		{
			// Subtype 0 sets the hat id and refreshes the option strings. Subtypes 2, 3 and 4 are
			// handled below, and others are ignored.
			sbyte b = packet.Read<sbyte>();
			if (b == 0)
			{
				Char.myCharz().idHat = packet.Read<short>();
				SoundMn.gI().getStrOption();
				return;
			}
			if (b == 2)
			{
				int charId = packet.Read<int>();
				sbyte flag = packet.Read<sbyte>();
				short imageId = packet.Read<short>();
				// The title is stored in danhHieu under the character id as "image,flag". For
				// example, image 7 with flag 1 gives "7,1".
				string text = imageId.ToString() + "," + flag.ToString();
				ImgByName.getImagePath("banner_" + imageId.ToString(), ImgByName.hashImagePath);
				GameCanvas.danhHieu.put(charId.ToString() + string.Empty, text);
				return;
			}
			if (b == 3)
			{
				// Creates the small image and records its id as BackgroudEffect.id_water1.
				short imageId = packet.Read<short>();
				SmallImage.createImage(imageId);
				BackgroudEffect.id_water1 = imageId;
				return;
			}
			if (b == 4)
			{
				string text2 = packet.ReadString();
				GameCanvas.messageServer.addElement(text2);
			}
		}

		[Route("MSG", "/48")]
		public void HandleCmd_48(RaldaroClientTransport client, CmdModel packet)
		{
			// The server index is set before resetting to the login screen and disconnecting.
			// waitToLogin then lets the login run again against the new selection.
			ServerListScreen.ipSelect = (int)packet.Read<sbyte>();
			GameCanvas.instance.doResetToLoginScr(GameCanvas.serverScreen);
			client.Disconnect();
			GameCanvas.endDlg();
			ServerListScreen.waitToLogin = true;
		}

		[Route("MSG", "/121")]
		public void HandleCmd_121(RaldaroClientTransport client, CmdModel packet)
		{
			// Both strings must be set before createAdmob runs.
			mSystem.publicID = packet.ReadString();
			mSystem.strAdmob = packet.ReadString();
			mSystem.createAdmob();
		}

		[Route("MSG", "/122")]
		public void HandleCmd_122(RaldaroClientTransport client, CmdModel packet)
		{
			// Starts the login countdown, with currTimeLogin and lastTimeLogin set to the same
			// current time.
			LoginScr.timeLogin = packet.Read<short>();
			LoginScr.currTimeLogin = (LoginScr.lastTimeLogin = mSystem.currentTimeMillis());
			GameCanvas.endDlg();
		}

		[Route("MSG", "/124")]
		public void HandleCmd_124(RaldaroClientTransport client, CmdModel packet)
		{
			short npcId = packet.Read<short>();
			string text = packet.ReadString();
			// Translate NPC dialog lines through the localization bridge.
			text = LocalizationBridge.Resolve(text);
			// The text is read and resolved before the lookup, so a missing NPC simply drops it.
			Npc npc = GameScr.findNPCInMap(npcId);
			if (npc != null)
			{
				npc.addInfo(text);
			}
		}

		[Route("MSG", "/125")]
		public void HandleCmd_125(RaldaroClientTransport client, CmdModel packet)
		{
			sbyte fusionState = packet.Read<sbyte>();
			int charId = packet.Read<int>();
			short maxHp = -1;
			short xHp = 0;
			short xExp = -1;
			short xDame = -1;
			// The four stat shorts are read only when at least eight bytes remain. Otherwise the
			// defaults are -1, 0, -1 and -1.
			if (packet.RemainingBytes >= 8)
			{
				maxHp = packet.Read<short>();
				xHp = packet.Read<short>();
				xExp = packet.Read<short>();
				xDame = packet.Read<short>();
			}

			// The player's own id maps to Char.myCharz(), and any other id is looked up in the
			// map. Unknown characters are ignored.
			Char c = (charId == Char.myCharz().charID) ? Char.myCharz() : GameScr.findCharInMap(charId);
			if (c != null)
			{
				c.setFusion(fusionState, maxHp, xHp, xExp, xDame);
			}
		}
	}
}
