/*
 * Drives the bank screen frame by frame. OpenBank creates the script and GUI, dials the phone
 * contact and runs frames until Main is drawn. Each test then clicks drawn labels or presses
 * controls through GameFolder. It checks the drawn texts, the player's money, GUI.AccountBalances
 * and Accounts.ini.
 */
using GTA;
using iFruitAddon2;
using Xunit;

namespace FleecaBankingSystem.Tests
{
    /// <summary>The bank screen, with FleecaBankingScript and GUI created and ticked as the game does.</summary>
    public class BankScreenTests : GameFolder
    {
        /// <summary>
        /// Going "&lt;" from Account 1 wraps to Account 10, and "&gt;" comes back to index 0. The
        /// scroll-down then leaves currentbank at 1 only when wheel switching is on.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BankScreenLoadsSwitchesAccountsAndExits(bool wheel)
        {
            Set("Settings.ini", "Settings", "Allow_Switch_Account_With_Mouse_Wheel", wheel);
            Set("Accounts.ini", "ADDON2", "MONEYSTORED[10]", 700);
            OpenBank();
            Assert.Contains(GameHost.Frame.Texts, text => text.Text == "Account 1");

            Click("<");
            Assert.Contains(GameHost.Frame.Texts, text => text.Text == "Account 10");
            Assert.Contains(GameHost.Frame.Texts, text => text.Text == "Balance: $700");
            Click(">");
            Press(Control.CursorScrollDown);
            Assert.Equal(wheel ? 1 : 0, FleecaBankingScript.currentbank);

            Click("Exit");
            Assert.False(GUI.GUIOn);
        }

        /// <summary>
        /// The expected values imply the keys leave 120 typed, with Delete removing the 9: a
        /// deposit of 120 takes 1000 cash to 880, and a withdrawal of 120 takes a 500 balance to
        /// 380.
        /// </summary>
        [Theory]
        [InlineData("Deposit", 1000, 0, 880, 120)]
        [InlineData("Withdraw", 0, 500, 120, 380)]
        public void TransactionMovesTheTypedAmountAndRefusesTooMuch(string screen, int cash, int balance, int cashAfter, int balanceAfter)
        {
            Set("Accounts.ini", "ADDON2", "MONEYSTORED[1]", balance);
            Game.Player.Money = cash;
            OpenBank();
            Click(screen);
            Press(Control.FrontendAccept);
            // Accept with nothing typed must leave the transaction screen open.
            Assert.Equal(screen, GUI.CurrentScreen.ToString());

            Click("1");
            Press(Control.SelectWeaponMelee);
            Click("9");
            Press(Control.FrontendDelete);
            Click("0");
            Press(Control.FrontendAccept);
            Assert.Equal(cashAfter, Game.Player.Money);
            Assert.Equal(balanceAfter, GUI.AccountBalances[0]);
            // The new balance must also be saved to Accounts.ini, not just held in memory.
            Assert.Equal(balanceAfter, ScriptSettings.Load(Ini("Accounts.ini")).GetValue("ADDON2", "MONEYSTORED[1]", -1));
            Assert.Equal(GUI.GUIScreen.Main, GUI.CurrentScreen);

            // 999 exceeds both the 880 cash and the 380 balance, so this second transaction must
            // move nothing and add exactly one notice.
            Click(screen);
            int notices = GameHost.Notices.Count;
            Click("9");
            Click("9");
            Click("9");
            Press(Control.FrontendAccept);
            Assert.Equal(cashAfter, Game.Player.Money);
            Assert.Equal(balanceAfter, GUI.AccountBalances[0]);
            Assert.Equal(notices + 1, GameHost.Notices.Count);
        }

        /// <summary>Dials the bank, which opens at Loading, and runs frames until Main is drawn.</summary>
        private static void OpenBank()
        {
            // Commission is turned off so balances stay exactly as the test set them.
            Set("Settings.ini", "Settings", "Allow_Commission", false);
            new FleecaBankingScript();
            new GUI();
            CustomiFruit.Dial("Fleeca Banking System");
            // The stub answers once GameTime minus the dial time reaches the contact's
            // DialTimeout, so this jump lets the next frame's Update answer.
            Game.GameTime += 3000;
            Frames(1);
            Assert.Equal(GUI.GUIScreen.Loading, GUI.CurrentScreen);
            RunUntil(() => GUI.CurrentScreen == GUI.GUIScreen.Main);
            // The extra frame puts Main's texts into GameHost.Frame, where Click looks up labels.
            Frames(1);
        }
    }
}
