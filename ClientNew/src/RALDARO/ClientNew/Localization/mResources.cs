using System;

namespace RALDARO.ClientNew.Localization
{
    /// <summary>
    /// The client's texts in the chosen language, set by loadLanguague.
    /// </summary>
    public class mResources
    {
        /// <summary>
        /// 0 is Vietnamese, 1 English.
        /// </summary>
        public static int language;

        public static string CANCEL;
        public static string cannot_find_clan;
        public static string donate;
        public static string downloading_data;
        public static string hasJustUpgrade1;
        public static string hasJustUpgrade2;
        public static string HP;
        public static string[] inventory;
        public static string KI;
        public static string LEARN_SKILL;
        public static string miss;
        public static string[][] petMainTab;
        public static string playNew;
        public static string pls_restart_game_error;
        public static string plsRestartGame;
        public static string receive;
        public static string say_wat_do_u_want_to_buy;
        public static string say_wat_do_u_want_to_buy2;
        public static string zone;

        public static void loadLanguague()
        {
            // The tree holds no text tables, so both languages get these plain English texts; what the
            // server sends is translated by LocalizationBridge.
            CANCEL = "Cancel";
            cannot_find_clan = "Clan not found";
            donate = "Donate";
            downloading_data = "Downloading data";
            inventory = new string[] { "Inventory" };
            hasJustUpgrade1 = "You have just upgraded ";
            hasJustUpgrade2 = ".";
            HP = "HP";
            KI = "KI";
            petMainTab = new string[][] { new string[] { "Pet" } };
            LEARN_SKILL = "Learned";
            miss = "Miss";
            playNew = "Play new";
            receive = "Receive";
            zone = "Zone";
            // Messages and questions.
            pls_restart_game_error = "An error occurred, please restart the game";
            plsRestartGame = "Please restart the game";
            say_wat_do_u_want_to_buy = "What do you want to buy?";
            say_wat_do_u_want_to_buy2 = "What else do you want to buy?";
        }
    }
}
