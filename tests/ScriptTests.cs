/*
 * Checks FleecaBankingScript without a GUI instance. Constructing it reads Settings.ini and
 * Accounts.ini, and settings decide whether the phone contact answers and whether the ATM prompt
 * shows. A Context press moves the player to the ATM and runs a card scene before the bank screen
 * opens, and commission is paid on a game-time period. StandNearAtm places the prop and the player
 * before constructing the script.
 */
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using iFruitAddon2;
using Xunit;

namespace FleecaBankingSystem.Tests
{
    /// <summary>The script's jobs, with FleecaBankingScript alone created and ticked as the game does.</summary>
    public class ScriptTests : GameFolder
    {
        [Fact]
        public void StartReadsTheSettingsAndTheTenBalances()
        {
            Set("Settings.ini", "Settings", "Fleeca_ATMs_Only", true);
            Set("Settings.ini", "Settings", "CommissionFequencyMinutes", 2.5f);
            Set("Settings.ini", "Settings", "DrawAspect", "1.5,2");
            Set("Settings.ini", "Settings", "DrawCallsPerFrame", 3);
            // Only accounts 1 and 10 are written, so the other eight balances must read as 0.
            File.WriteAllText(Ini("Accounts.ini"), "[ADDON2]\nCOMMISSION = 0.1\nMONEYSTORED[1] = 100\nMONEYSTORED[10] = 1000\n");

            FleecaBankingScript script = new FleecaBankingScript();

            Assert.Contains("Fleeca Banking System", GameHost.Notices[0]);
            Assert.True(FleecaBankingScript.Fleeca_ATMs_Only);
            Assert.Equal(2.5f, script.CommissionFequencyMinutes);
            Assert.Equal(0.1f, FleecaBankingScript.Commission);
            Assert.Equal((1.5f, 2f), (GUI.DrawAspect.X, GUI.DrawAspect.Y));
            Assert.Equal(3, GUI.DrawCallsPerFrame);
            Assert.Equal(new[] { 100, 0, 0, 0, 0, 0, 0, 0, 0, 1000 }, GUI.AccountBalances);

            // An unparseable DrawAspect must fall back to 1.1,1.
            Set("Settings.ini", "Settings", "DrawAspect", "wide");
            new FleecaBankingScript();
            Assert.Equal((1.1f, 1f), (GUI.DrawAspect.X, GUI.DrawAspect.Y));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PhoneContactOpensTheBankScreenOnlyWhenEnabled(bool enabled)
        {
            // With the contact disabled the dial goes unanswered, and GUIOn and Main keep the
            // values GameFolder reset.
            Set("Settings.ini", "Settings", "Enable_Phone_Contact", enabled);
            new FleecaBankingScript();

            CustomiFruit.Dial("Fleeca Banking System");
            Game.GameTime += 3000;
            Frames(1);

            Assert.Equal(enabled, GUI.GUIOn);
            Assert.Equal(enabled ? GUI.GUIScreen.Loading : GUI.GUIScreen.Main, GUI.CurrentScreen);
        }

        /// <summary>
        /// A prompt needs Enable_ATM_use; with Fleeca_ATMs_Only set, a prompt also needs the
        /// prop_fleeca_atm model.
        /// </summary>
        [Theory]
        [InlineData("prop_fleeca_atm", true, false, true)]
        [InlineData("prop_atm_01", true, false, true)]
        [InlineData("prop_fleeca_atm", false, false, false)]
        [InlineData("prop_atm_01", true, true, false)]
        [InlineData("prop_fleeca_atm", true, true, true)]
        public void AtmPromptFollowsTheSettings(string model, bool atmUse, bool fleecaOnly, bool prompt)
        {
            Set("Settings.ini", "Settings", "Enable_ATM_use", atmUse);
            Set("Settings.ini", "Settings", "Fleeca_ATMs_Only", fleecaOnly);
            StandNearAtm(model);

            Frames(1);

            Assert.Equal(prompt ? "Press ~INPUT_CONTEXT~ Use ATM" : "", GameHost.Frame.HelpText);
        }

        [Fact]
        public void ContextWalksToTheAtmAndTheCardSceneOpensTheBankScreen()
        {
            Prop atm = StandNearAtm("prop_fleeca_atm");
            GameHost.Press(Control.Context);

            RunUntil(() => FleecaBankingScript.IsUsingAtm);
            // The player must end at the point 0.6 units along negative Y in the ATM's own frame.
            Assert.Equal(atm.GetOffsetPosition(new Vector3(0f, -0.6f, 0f)), Game.Player.Character.Position);
            // The card prop exists during the scene, before the screen turns on.
            Assert.Contains(FleecaBankingScript.CreditCard, World.Props);
            Assert.False(GUI.GUIOn);

            RunUntil(() => GUI.GUIOn);
            Assert.DoesNotContain(FleecaBankingScript.CreditCard, World.Props);
            Assert.Equal(GUI.GUIScreen.Loading, GUI.CurrentScreen);
        }

        [Fact]
        public void AbortDuringTheCardSceneDeletesTheCard()
        {
            StandNearAtm("prop_fleeca_atm");
            GameHost.Press(Control.Context);
            RunUntil(() => FleecaBankingScript.IsUsingAtm);

            // Aborting the script mid-scene must remove the card from the world.
            GameHost.Abort();

            Assert.DoesNotContain(FleecaBankingScript.CreditCard, World.Props);
        }

        /// <summary>
        /// With the shipped settings, the first payout comes within two frames: 1000 gains 50,
        /// 50000 gains 1250, and 19 gains nothing.
        /// </summary>
        [Fact]
        public void CommissionPaysTheTiersOncePerPeriodAndSavesThem()
        {
            Set("Accounts.ini", "ADDON2", "MONEYSTORED[1]", 1000);
            Set("Accounts.ini", "ADDON2", "MONEYSTORED[2]", 50000);
            Set("Accounts.ini", "ADDON2", "MONEYSTORED[3]", 19);
            new FleecaBankingScript();

            Frames(2);
            Assert.Equal(new[] { 1050, 51250, 19 }, GUI.AccountBalances.Take(3));
            Assert.Equal(51250, ScriptSettings.Load(Ini("Accounts.ini")).GetValue("ADDON2", "MONEYSTORED[2]", 0));
            Assert.Single(GameHost.Notices, notice => notice.Contains("Commission Just Increase"));

            // This lands 100 ms short of five minutes, so no second payout is made.
            Game.GameTime += 5 * 60000 - 100;
            Frames(1);
            Assert.Equal(1050, GUI.AccountBalances[0]);

            // At exactly five minutes, 1050 gains 5% (52.5), giving 1102.
            Game.GameTime += 100;
            Frames(1);
            Assert.Equal(1102, GUI.AccountBalances[0]);
        }

        /// <summary>An ATM 3 units ahead of the player, who stands 2.2 from its stand point.</summary>
        private static Prop StandNearAtm(string model)
        {
            // The prop sits 3 units ahead of the player along Y, and the script is created only
            // after both are placed.
            Prop atm = World.CreateProp(new Model(model), new Vector3(0f, 5f, 0f), false, false);
            Game.Player.Character.Position = new Vector3(0f, 2f, 0f);
            new FleecaBankingScript();
            return atm;
        }
    }
}
