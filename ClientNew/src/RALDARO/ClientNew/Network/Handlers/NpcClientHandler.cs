/*
 * Decodes server command packets, each routed by its message id, and writes the results into
 * shared static client state: the ranking panel, NPC menus and chat popups, the current task and
 * its progress, and task orders. Every handler reads fields one after another, so the read order
 * must match the packet's layout exactly. Optional trailing fields are read only when
 * RemainingBytes leaves room for them. The handlers keep no state of their own and rely on
 * GameCanvas, GameScr and Char.myCharz().
 */
using System;
using ElleVia.Platforms.Attributes;
using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Network.Core;
using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.Collections;
using Godot;

namespace RALDARO.ClientNew.Network.Handlers;

[Handler("v1", "cmd")]
public class NpcClientHandler
{
    [Route("MSG", "/-96")]
    public void HandleCmd_Minus96(RaldaroClientTransport client, CmdModel packet)
    {
        // The panel type is read first but is applied only after the list is filled, through
        // setTypeTop.
        sbyte t = packet.Read<sbyte>();
        // Clearing the list first stops entries from an earlier ranking from mixing with the new
        // ones.
        GameCanvas.panel.vTop.removeAllElements();
        string topName = LocalizationBridge.Resolve(packet.ReadString());
        sbyte numTop = packet.Read<sbyte>();
        for (int i = 0; i < numTop; i++)
        {
            int rank = packet.Read<int>();
            int id = packet.Read<int>();
            short headID = packet.Read<short>();
            short headICON = packet.Read<short>();
            short body = packet.Read<short>();
            short leg = packet.Read<short>();
            string name = packet.ReadString();
            string info = packet.ReadString();

            TopInfo topInfo = new TopInfo();
            topInfo.rank = rank;
            topInfo.headID = headID;
            topInfo.headICON = headICON;
            topInfo.body = body;
            topInfo.leg = leg;
            topInfo.name = LocalizationBridge.Resolve(name);
            topInfo.info = LocalizationBridge.Resolve(info);
            // info2 is the eighth field of each entry, read straight after info; moving this read
            // would misalign every later field.
            topInfo.info2 = LocalizationBridge.Resolve(packet.ReadString());
            topInfo.pId = id;
            GameCanvas.panel.vTop.addElement(topInfo);
        }
        GameCanvas.panel.topName = topName;
        GameCanvas.panel.setTypeTop(t);
        GameCanvas.panel.show();
    }

    [Route("MSG", "/32")]
    public void HandleCmd_32(RaldaroClientTransport client, CmdModel packet)
    {
        InfoDlg.hide();
        GameCanvas.debug("SA68", 2);
        // The short id is widened to int so it can be compared with template ids and passed to the
        // Npc constructor.
        int npcTemplateId = packet.Read<short>();
        for (int i = 0; i < GameScr.vNpc.size(); i++)
        {
            // A match needs the template id and also needs that NPC to be the player's focus;
            // otherwise the loop moves on.
            if (((Npc)GameScr.vNpc.elementAt(i)).template.npcTemplateId == npcTemplateId)
            {
                if (((Npc)GameScr.vNpc.elementAt(i)).Equals(Char.myCharz().npcFocus))
                {
                    Npc npc = (Npc)GameScr.vNpc.elementAt(i);
                    // The message and menu are read only once a match is found, so each branch
                    // reads the same remaining bytes.
                    string chatMessage = LocalizationBridge.Resolve(packet.ReadString());
                    string[] menu = new string[packet.Read<sbyte>()];
                    for (int j = 0; j < menu.Length; j++)
                    {
                        menu[j] = LocalizationBridge.Resolve(packet.ReadString());
                    }
                    GameScr.gI().createMenu(menu, npc);
                    ChatPopup.addChatPopup(chatMessage, 100000, npc);
                    // Returning here skips the fallback below, which would otherwise read the same
                    // fields a second time.
                    return;
                }
            }
        }
        // When no focused NPC has this template, a new Npc is built from the template id, with a
        // value taken from GameScr.info1.charId for the player's gender.
        Npc npcCreate = new Npc(npcTemplateId, 0, -100, 100, npcTemplateId, GameScr.info1.charId[Char.myCharz().cgender][2]);
        string chatMessageNew = LocalizationBridge.Resolve(packet.ReadString());
        string[] menuNew = new string[packet.Read<sbyte>()];
        for (int i = 0; i < menuNew.Length; i++)
        {
            menuNew[i] = LocalizationBridge.Resolve(packet.ReadString());
        }

        // The avatar is an optional trailing int and replaces the constructor's value only when at
        // least four bytes remain.
        if (packet.RemainingBytes >= 4)
        {
            npcCreate.avatar = packet.Read<int>();
        }

        GameScr.gI().createMenu(menuNew, npcCreate);
        ChatPopup.addChatPopup(chatMessageNew, 100000, npcCreate);
    }

    [Route("MSG", "/33")]
    public void HandleCmd_33(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA51", 2);
        InfoDlg.hide();
        GameCanvas.clearKeyHold();
        GameCanvas.clearKeyPressed();
        MyVector menuVect = new MyVector();
        // Every remaining string becomes a command with id 88822; the loop ends only because each
        // ReadString consumes bytes.
        while (packet.RemainingBytes > 0)
        {
            string s = LocalizationBridge.Resolve(packet.ReadString());
            menuVect.addElement(new Command(s, GameCanvas.instance, 88822, null));
        }
        // With no focused NPC, the commands gathered so far are dropped and no menu opens.
        if (Char.myCharz().npcFocus == null)
        {
            return;
        }
        for (int i = 0; i < Char.myCharz().npcFocus.template.menu.Length; i++)
        {
            string[] array = Char.myCharz().npcFocus.template.menu[i];
            // The first element of each template entry is its label, and the whole array goes
            // along as the command's argument under id 88820.
            menuVect.addElement(new Command(LocalizationBridge.Resolve(array[0]), GameCanvas.instance, 88820, array));
        }
        GameCanvas.menu.startAt(menuVect, 3);
    }

    [Route("MSG", "/39")]
    public void HandleCmd_39(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA49", 2);
        GameScr.gI().typeTradeOrder = 2;
        // typeTradeOrder has just been set to 2, so only typeTrade decides whether the wait dialog
        // shows.
        if (GameScr.gI().typeTrade >= 2 && GameScr.gI().typeTradeOrder >= 2)
        {
            InfoDlg.showWait();
        }
    }

    [Route("MSG", "/40")]
    public void HandleCmd_40(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA52", 2);
        GameCanvas.taskTick = 150;
        short id = packet.Read<short>();
        sbyte index = packet.Read<sbyte>();
        string name = LocalizationBridge.Resolve(Res.changeString(packet.ReadString()));
        string detail = LocalizationBridge.Resolve(Res.changeString(packet.ReadString()));
        // The sub-task count sets the size of every parallel array, and GameScr.tasks and mapTasks
        // are replaced, not reused.
        string[] subNames = new string[packet.Read<sbyte>()];
        string[] subTips = new string[subNames.Length];
        GameScr.tasks = new int[subNames.Length];
        GameScr.mapTasks = new int[subNames.Length];
        short[] counts = new short[subNames.Length];
        short npcIdTask = -1;
        for (int i = 0; i < subNames.Length; i++)
        {
            string subName = LocalizationBridge.Resolve(Res.changeString(packet.ReadString()));
            GameScr.tasks[i] = packet.Read<sbyte>();
            GameScr.mapTasks[i] = packet.Read<short>();
            string subTip = LocalizationBridge.Resolve(Res.changeString(packet.ReadString()));
            // A count of -1 marks a sub-task whose count the packet did not supply.
            counts[i] = -1;
            // For an empty name, subNames[i] and subTips[i] stay null, while tasks and mapTasks
            // are still filled for that index.
            if (!subName.Equals(string.Empty))
            {
                subNames[i] = subName;
                subTips[i] = subTip;
            }
        }

        // Example: 3 sub-tasks with 6 bytes left gives an npc id and two counts, and counts[2]
        // stays -1.
        if (packet.RemainingBytes >= 2)
        {
            npcIdTask = packet.Read<short>();
            for (int i = 0; i < subNames.Length && packet.RemainingBytes >= 2; i++)
            {
                counts[i] = packet.Read<short>();
            }
        }

        Char.myCharz().taskMaint = new Task(id, index, name, detail, subNames, counts, npcIdTask, subTips);

        if (Char.myCharz().npcFocus != null)
        {
            Npc.clearEffTask();
        }

        // Passing false here and true in the next-step handler lets taskAction tell a newly loaded
        // task from an advanced one.
        Char.taskAction(false);
    }

    [Route("MSG", "/41")]
    public void HandleCmd_41(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA53", 2);
        GameCanvas.taskTick = 100;
        Godot.GD.Print("TASK NEXT");
        // The step advances locally without reading the packet, so a task must already be loaded
        // into taskMaint.
        Char.myCharz().taskMaint.index++;
        Char.myCharz().taskMaint.count = 0;
        Npc.clearEffTask();
        Char.taskAction(true);
    }

    [Route("MSG", "/96")]
    public void HandleCmd_96(RaldaroClientTransport client, CmdModel packet)
    {
        GameCanvas.debug("SA77a", 2);
        // C# evaluates arguments left to right, so the reads run in this order: sbyte, short,
        // short, string, string, sbyte, sbyte.
        Char.myCharz().taskOrders.addElement(new TaskOrder(packet.Read<sbyte>(), packet.Read<short>(), packet.Read<short>(), LocalizationBridge.Resolve(packet.ReadString()), LocalizationBridge.Resolve(packet.ReadString()), packet.Read<sbyte>(), packet.Read<sbyte>()));
    }

    [Route("MSG", "/97")]
    public void HandleCmd_97(RaldaroClientTransport client, CmdModel packet)
    {
        sbyte taskId = packet.Read<sbyte>();
        // Only the first order with a matching taskId is updated; if none matches, the count is
        // left unread.
        for (int i = 0; i < Char.myCharz().taskOrders.size(); i++)
        {
            TaskOrder taskOrder = (TaskOrder)Char.myCharz().taskOrders.elementAt(i);
            if (taskOrder.taskId == taskId)
            {
                taskOrder.count = packet.Read<short>();
                break;
            }
        }
    }
}
