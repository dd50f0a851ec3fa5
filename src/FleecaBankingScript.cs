/*
 * Runs an ATM and bank-account feature on the script tick. At load it reads toggles from
 * Settings.ini and up to ten balances from Accounts.ini into the GUI class's AccountBalances list,
 * then registers a phone contact and the tick handler. Each tick adds a periodic commission to
 * every balance and writes it back to the accounts file, then looks for nearby ATM props, walks
 * the player to one when the context key is pressed and plays an entry scene. When that scene
 * ends, or when the phone contact is answered, it switches the GUI to its loading screen and turns
 * it on. Balances are kept both in the list and in the ini file; deposit and withdrawal update
 * both and save right away.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Control = GTA.Control;
using iFruitAddon2;
using static LANNOVIKModHelperNew.ChatColorFormatter;
using static FleecaBankingSystem.GUI;

namespace FleecaBankingSystem
{
    /// <summary>
    /// Script entry point. Most state is static and shared with the GUI class through the static
    /// import, so GUIOn, CurrentScreen, the loading-bar fields and AccountBalances are all read and
    /// written from here.
    /// </summary>
    public class FleecaBankingScript : Script
    {
        /// <summary>
        /// These toggles hold the defaults. LoadMainSettings overwrites each one with the value
        /// from Settings.ini, using the current value whenever a key is missing.
        /// </summary>
        public static bool Enable_Phone_Contact = true;
        public static bool Enable_ATM_use = true;
        public static bool Fleeca_ATMs_Only = false;
        public static bool Enable_Markers = false;
        public static bool Allow_Keyspress_One_To_Nine_In_Deposit_Withdrawal_UI = true;
        public static bool Allow_Fast_Confirm_Transaction_On_Press_Enter = true;
        public static bool Allow_Switch_Account_With_Mouse_Wheel = true;
        public static bool Allow_keypress_Delete_to_Remove_Last_Number = true;
        public static bool Allow_Commission = true;
        public static bool Allow_Commission_Notification = true;
        public static ScriptSettings Config;
        public static ScriptSettings ConfigSettings;
        public static int MoneyVaultBought = 0;
        public static float MoneyStored = 0;
        public static float Commission = 0.05f;
        public static string MarkerColorString = "50, 213, 255";
        public static Color MarkerColor = Color.FromArgb(0, 50, 213, 255);
        public static int currentbank = 0;
        public static bool firstTime = true;
        public static string ModName = "Fleeca Banking System";
        public static string Developer = "CALVANOR";
        public static string Version = "1";
        /// <summary>
        /// Model names searched by the general ATM branch of onTick. The Fleeca-only branch ignores
        /// this list and looks only for "prop_fleeca_atm".
        /// </summary>
        public List<string> Atms = new List<string> { "prop_fleeca_atm", "prop_atm_01", "prop_atm_02", "prop_atm_03" };
        /// <summary>
        /// Minutes between commission payouts. onTick multiplies this by 60000 to get milliseconds:
        /// the default 5 gives 300000 ms.
        /// </summary>
        public float CommissionFequencyMinutes = 5f;
        /// <summary>
        /// Game time after which the next payout is due. It starts at construction time, so the
        /// first payout comes on the first tick after game time has moved past that point.
        /// </summary>
        public int CurrentCommissionTime = Game.GameTime;
        public static bool read;
        public static CustomiFruit ifruit;
        public bool PlayingAnim = false;
        public static bool IsUsingAtm = false;
        public static Vector3 MoneyStorageMarker = new Vector3(195.0f, 5191.0f, -90.0f);
        /// <summary>
        /// Handle of the synchronized scene made in EnterATM. onTick polls its phase to detect when
        /// the entry animation has finished.
        /// </summary>
        public static int EnterScene;
        /// <summary>
        /// Card prop held in the player's hand during the entry scene. It is deleted when the scene
        /// ends, when a new scene replaces it, or when the script is aborted.
        /// </summary>
        public static Prop CreditCard;
        /// <summary>
        /// Set by the context key while in range; cleared on arrival, or when no ATM is within 3
        /// units.
        /// </summary>
        public bool WalkingToAtm = false;
        /// <summary>
        /// Tick counter that spaces out repeated go-to tasks during a walk.
        /// </summary>
        public int WalkTimer = 0;
        public static Prop LastAtm;

        public FleecaBankingScript()
        {
            // Startup banner, built with the color helpers from the statically imported
            // ChatColorFormatter.
            GTA.UI.Notification.Show($"{StartCustomColor(ConvertRGBColortoHex(new Vector3(0, 180, 0)))}{ModName}{EndCustomColor()}\nAuthor: ~b~{Developer}~w~\nVersion ~b~1.0");

            // Settings must load before the contact is built below, because Enable_Phone_Contact
            // decides whether the contact is added.
            LoadMainSettings("scripts//FleecaBankingSystem//Settings.ini");

            // Fills AccountBalances from the accounts file and keeps Config open. The commission,
            // deposit and withdrawal code later write through that same Config.
            LoadIniFile("scripts//FleecaBankingSystem//Accounts.ini");

            ifruit = new CustomiFruit()
            {
                CenterButtonColor = System.Drawing.Color.Orange,
                LeftButtonColor = System.Drawing.Color.LimeGreen,
                RightButtonColor = System.Drawing.Color.Purple,
                CenterButtonIcon = SoftKeyIcon.Fire,
                LeftButtonIcon = SoftKeyIcon.Police,
                RightButtonIcon = SoftKeyIcon.Website,
            };

            // The second SetWallpaper call runs after this one.
            ifruit.SetWallpaper(new Wallpaper("char_facebook"));

            ifruit.SetWallpaper(Wallpaper.BadgerDefault);

            iFruitContact PhoneContact = new iFruitContact("Fleeca Banking System");
            // Answering the contact opens the banking GUI through loadMenu. DialTimeout sets how
            // long the call rings before it is answered.
            PhoneContact.Answered += loadMenu;
            PhoneContact.DialTimeout = 3000;
            PhoneContact.Active = true;
            PhoneContact.Icon = ContactIcon.FleecaBank;
            PhoneContact.Name = "Fleeca Banking System";
            // The contact is built either way, but it is added to the phone only when the setting
            // allows it.
            if (Enable_Phone_Contact) ifruit.Contacts.Add(PhoneContact);

            // onTick drives everything after this: commission, ATM detection, the walk, the entry
            // animation and the phone update.
            Tick += onTick;

            // Deletes the held card prop if the script stops while the entry scene is still
            // playing.
            Aborted += OnShutdown;

        }

        /// <summary>
        /// Reads the Settings section of the given ini. If the load or any read throws, the outer
        /// catch shows a notification, and every value not yet read keeps its current value.
        /// </summary>
        private void LoadMainSettings(string iniName)
        {
            try
            {
                ConfigSettings = GTA.ScriptSettings.Load(iniName);
                Enable_Phone_Contact = ConfigSettings.GetValue<bool>("Settings", "Enable_Phone_Contact", Enable_Phone_Contact);
                Enable_ATM_use = ConfigSettings.GetValue<bool>("Settings", "Enable_ATM_use", Enable_ATM_use);
                Fleeca_ATMs_Only = ConfigSettings.GetValue<bool>("Settings", "Fleeca_ATMs_Only", Fleeca_ATMs_Only);
                Enable_Markers = ConfigSettings.GetValue<bool>("Settings", "Enable_Markers", Enable_Markers);
                Allow_Keyspress_One_To_Nine_In_Deposit_Withdrawal_UI = ConfigSettings.GetValue<bool>("Settings", "Allow_Keyspress_One_To_Nine_In_Deposit_Withdrawal_UI", Allow_Keyspress_One_To_Nine_In_Deposit_Withdrawal_UI);
                Allow_Fast_Confirm_Transaction_On_Press_Enter = ConfigSettings.GetValue<bool>("Settings", "Allow_Fast_Confirm_Transaction_On_Press_Enter", Allow_Fast_Confirm_Transaction_On_Press_Enter);
                Allow_Switch_Account_With_Mouse_Wheel = ConfigSettings.GetValue<bool>("Settings", "Allow_Switch_Account_With_Mouse_Wheel", Allow_Switch_Account_With_Mouse_Wheel);
                Allow_keypress_Delete_to_Remove_Last_Number = ConfigSettings.GetValue<bool>("Settings", "Allow_keypress_Delete_to_Remove_Last_Number", Allow_keypress_Delete_to_Remove_Last_Number);
                Allow_Commission = ConfigSettings.GetValue<bool>("Settings", "Allow_Commission", Allow_Commission);
                Allow_Commission_Notification = ConfigSettings.GetValue<bool>("Settings", "Allow_Commission_Notification", Allow_Commission_Notification);
                // Any float is accepted here; onTick converts it to milliseconds.
                CommissionFequencyMinutes = ConfigSettings.GetValue<float>("Settings", "CommissionFequencyMinutes", CommissionFequencyMinutes);
                try
                {
                    // DrawAspect is stored as "x,y", for example "1.1,1". A missing key leaves the
                    // empty string, so the parse below throws and the inner catch uses 1.1 by 1.
                    string str = "";
                    str = ConfigSettings.GetValue<string>("Settings", "DrawAspect", str);
                    string[] vec = str.Split(',');
                    // NumberStyles.Any parses with the current culture, so the decimal separator
                    // in the file must match that culture.
                    float x = float.Parse(vec[0], NumberStyles.Any);
                    float y = float.Parse(vec[1], NumberStyles.Any);
                    GUI.DrawAspect = new Vector2(x, y);
                }
                catch
                {
                    GUI.DrawAspect = new Vector2(1.1f, 1f);
                }
                // The key is read through GUI's current value, so a missing key leaves GUI's own
                // default unchanged.
                GUI.DrawCallsPerFrame = ConfigSettings.GetValue<int>("Settings", "DrawCallsPerFrame", GUI.DrawCallsPerFrame);
            }
            catch (Exception)
            {
                GTA.UI.Notification.Show("~r~Error~w~: MobileMoneyVault.ini Failed To Load.");
            }
        }

        /// <summary>
        /// Loads the commission rate and ten balances. File keys MONEYSTORED[1] to MONEYSTORED[10]
        /// map to list indices 0 to 9, and each list value is the fallback when its key is absent.
        /// </summary>
        private void LoadIniFile(string iniName)
        {
            try
            {
                Config = GTA.ScriptSettings.Load(iniName);
                Commission = Config.GetValue<float>("ADDON2", "COMMISSION", Commission);
                // Values are read as floats and cut to int when stored; 1250.9 in the file becomes
                // 1250. MoneyStored is only a scratch variable here and ends holding the tenth
                // account's value.
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 1 + "]", AccountBalances[0]);
                AccountBalances[0] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 2 + "]", AccountBalances[1]);
                AccountBalances[1] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 3 + "]", AccountBalances[2]);
                AccountBalances[2] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 4 + "]", AccountBalances[3]);
                AccountBalances[3] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 5 + "]", AccountBalances[4]);
                AccountBalances[4] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 6 + "]", AccountBalances[5]);
                AccountBalances[5] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 7 + "]", AccountBalances[6]);
                AccountBalances[6] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 8 + "]", AccountBalances[7]);
                AccountBalances[7] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 9 + "]", AccountBalances[8]);
                AccountBalances[8] = (int)MoneyStored;
                MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + 10 + "]", AccountBalances[9]);
                AccountBalances[9] = (int)MoneyStored;
            }
            catch (Exception)
            {
                // This catch also covers AccountBalances having fewer than ten entries, since the
                // index writes would throw. Any balances set before the throw keep their new
                // values.
                GTA.UI.Notification.Show("~r~Error~w~: MobileMoneyVault.ini Failed To Load.");
            }
        }

        /// <summary>
        /// Compares squared distances, so no square root is needed: for Radius 3 and a point 2.5
        /// away, dist_2 = 6.25 against radius_2 = 9, and "&lt;" returns true. A Sign other than the
        /// four handled strings returns false.
        /// </summary>
        public static bool GetDistance_VDIST2(Vector3 Position1, Vector3 Position2, string Sign, float Radius)
        {
            bool mbreturn = false;
            float radius_2 = Radius * Radius;
            float dist_2 = Function.Call<float>(Hash.VDIST2, Position1.X, Position1.Y, Position1.Z, Position2.X, Position2.Y, Position2.Z);

            if (Sign.Equals("<="))
            {
                if (dist_2 <= radius_2)
                { mbreturn = true; }
            }
            if (Sign.Equals("<"))
            {
                if (dist_2 < radius_2)
                { mbreturn = true; }
            }
            if (Sign.Equals(">="))
            {
                if (dist_2 >= radius_2)
                { mbreturn = true; }
            }
            if (Sign.Equals(">"))
            {
                if (dist_2 > radius_2)
                { mbreturn = true; }
            }
            return mbreturn;
        }

        /// <summary>
        /// Requests the animation dictionary and yields one frame at a time until it loads. It
        /// gives up after 1000 tries with a notification. It always returns the name, whether or
        /// not it loaded, so callers can pass the call straight in as an argument.
        /// </summary>
        public static string LoadDict(string dict)
        {
            int time = 0;
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, dict))
            {
                Function.Call(Hash.REQUEST_ANIM_DICT, dict);
                Script.Yield();
                time += 1;
                if (time >= 1000) { GTA.UI.Notification.Show("Animation Not Found " + dict); break; }
            }
            return dict;
        }

        /// <summary>
        /// Requests the model and, if the game has a valid entry for it, waits in 50 ms steps until
        /// it is loaded. Otherwise the request is released and the unloaded model is still
        /// returned, so callers get a Model either way. The overloads below follow the same steps
        /// for other ways of naming a model.
        /// </summary>
        public static Model RequestModel(string Name)
        {
            Model N = new Model(Name);
            N.Request(250);
            if (N.IsInCdImage && N.IsValid)
            {
                while (!N.IsLoaded) Script.Wait(50);
                return N;
            }
            else
            {
                N.MarkAsNoLongerNeeded();
                return N;
            }
        }

        public Model RequestModel(int Name)
        {
            Model N = new Model(Name);
            N.Request(250);
            if (N.IsInCdImage && N.IsValid)
            {
                while (!N.IsLoaded) Script.Wait(50);
                return N;
            }
            else
            {
                N.MarkAsNoLongerNeeded();
                return N;
            }
        }

        public Model RequestModel(PedHash Name)
        {
            Model N = new Model(Name);
            N.Request(250);
            if (N.IsInCdImage && N.IsValid)
            {
                while (!N.IsLoaded) Script.Wait(50);
                return N;
            }
            else
            {
                N.MarkAsNoLongerNeeded();
                return N;
            }
        }

        public Model RequestModel(VehicleHash Name)
        {
            Model N = new Model(Name);
            N.Request(250);
            if (N.IsInCdImage && N.IsValid)
            {
                while (!N.IsLoaded) Script.Wait(50);
                return N;
            }
            else
            {
                N.MarkAsNoLongerNeeded();
                return N;
            }
        }

        /// <summary>
        /// Places the player facing the ATM and starts the entry scene. It sets PlayingAnim, which
        /// onTick uses to open the GUI once the scene's phase reaches 1.
        /// </summary>
        public void EnterATM(Prop Atm)
        {
            LoadDict("amb@prop_human_atm@male@enter");
            LastAtm = Atm;
            // The offsets are in the ATM's own frame: negative Y places the player 0.6 units in
            // front of it, and the heading is copied so the player faces it.
            GTA.Game.Player.Character.Position = Atm.GetOffsetPosition(new Vector3(0f, -0.6f, 0f));
            GTA.Game.Player.Character.Heading = Atm.Heading;
            GTA.Game.Player.Character.Weapons.Select(WeaponHash.Unarmed);
            Vector3 Origin = Atm.GetOffsetPosition(new Vector3(0.2f, -0.2f, 0f));
            // The scene origin is offset slightly from the player's spot and turned 90 degrees
            // from the player's heading. Both tasks below use this same scene handle, so the ped
            // and the scene stay in step.
            EnterScene = Function.Call<int>(Hash.CREATE_SYNCHRONIZED_SCENE, Origin.X, Origin.Y, Origin.Z, 0f, 0f, Game.Player.Character.Heading + 90f, 2);
            // LoadDict returns at once here, because the dictionary was already loaded at the
            // start of this method.
            Function.Call(Hash.TASK_SYNCHRONIZED_SCENE, Game.Player.Character, EnterScene, LoadDict("amb@prop_human_atm@male@enter"), "enter", 1000f, -4f, 128, 0, 1148846080, 0);
            Function.Call(Hash.PLAY_SYNCHRONIZED_ENTITY_ANIM, Game.Player.Character, EnterScene, "enter", LoadDict("amb@prop_human_atm@male@enter"), 1000f, -8f, -8f, Game.Player.Character.Rotation.Z, 1148846080, 0);

            // Any earlier card is deleted before a new one is made, so at most one card prop
            // exists at a time from this code.
            if (CreditCard != null) { CreditCard.Delete(); }
            CreditCard = World.CreateProp(RequestModel("Prop_cs_credit_card"), Game.Player.Character.Position, false, false);
            Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, CreditCard, Game.Player.Character, Function.Call<int>(Hash.GET_PED_BONE_INDEX, Game.Player.Character, 28422), 0.15f, 0f, 0, 0, 90, 0, false, false, false, false, 2, true);
            IsUsingAtm = true;
            PlayingAnim = true;
        }

        private void OnShutdown(object sender, EventArgs e)
        {
            if (CreditCard != null)
            {
                CreditCard.Delete();
            }
        }

        /// <summary>
        /// Runs every frame. Its work comes in this order: commission payout, ATM proximity and
        /// walk, entry-scene completion, then the phone update.
        /// </summary>
        private void onTick(object sender, EventArgs e)
        {
            // Called every tick, so any script by this name that starts again is stopped on the
            // next frame.
            Function.Call(Hash.TERMINATE_ALL_SCRIPTS_WITH_THIS_NAME, "atm_trigger");

            if (Allow_Commission)
            {
                if (GTA.Game.GameTime > CurrentCommissionTime)
                {
                    // Schedules the next payout before paying this one. With the default 5
                    // minutes, each payout comes 300000 ms of game time after the previous one.
                    CurrentCommissionTime = (int)(GTA.Game.GameTime + (60000 * CommissionFequencyMinutes));
                    for (int i = 0; i < AccountBalances.Count; i++)
                    {
                        int balance = AccountBalances[i];
                        float commissionvalue = Commission;
                        // The rate falls as the balance grows. With Commission 0.05: 500 becomes
                        // 525, 20000 uses 0.025 and becomes 20500, and 2000000 uses 0.005 and
                        // becomes 2010000. Below 1000 the full rate still applies.
                        if (balance >= 1000) { commissionvalue = Commission; }
                        if (balance >= 10000) { commissionvalue = Commission / 2; }
                        if (balance >= 100000) { commissionvalue = Commission / 5; }
                        if (balance >= 1000000) { commissionvalue = Commission / 10; }
                        if (balance >= 10000000) { commissionvalue = Commission / 25; }
                        if (balance >= 100000000) { commissionvalue = Commission / 50; }
                        if (balance >= 1000000000) { commissionvalue = Commission / 100; }
                        // The added amount is cut to int, so small balances may gain nothing: 10 ×
                        // 0.05 = 0.5 adds 0. A zero balance stays zero.
                        AccountBalances[i] = balance + (int)(balance * commissionvalue);
                        // Each account is written and saved to the file within the loop, so the
                        // file matches the list after every step.
                        Config.SetValue<float>("ADDON2", "MONEYSTORED[" + (i + 1) + "]", AccountBalances[i]);
                        Config.Save();
                    }

                    if(Allow_Commission_Notification) TextNotification("CHAR_BANK_FLEECA", "Fleeca Bank", "Commission Just Increase", "Balance On your personal Fleeca Credit Card has increased");
                }
            }

            bool NearAtm = false;
            if (Enable_ATM_use && !Fleeca_ATMs_Only)
            {
                foreach (var atm in Atms)
                {
                    Vector3 pos = Game.Player.Character.Position;

                    // Finds the nearest object of this model within 30 units. The check after it
                    // repeats the same 30-unit range.
                    Prop Atm = Function.Call<Prop>(Hash.GET_CLOSEST_OBJECT_OF_TYPE, pos.X, pos.Y, pos.Z, 30.0f, Function.Call<int>(Hash.GET_HASH_KEY, atm), 0, 0, 0);
                    if (Atm != null)
                    {
                        if (GetDistance_VDIST2(Game.Player.Character.Position, Atm.Position, "<", 30.0f))
                        {
                            // The standing spot is 0.8 units in front of the machine. Its height
                            // comes from the ground, sampled one unit above, so the marker and
                            // distance checks sit on the floor rather than at the prop's base.
                            Vector3 AtmRange = Atm.GetOffsetPosition(new Vector3(0, -0.8f, 0));
                            AtmRange = new Vector3(AtmRange.X, AtmRange.Y, World.GetGroundHeight(new Vector3(AtmRange.X, AtmRange.Y, AtmRange.Z + 1.00f)));
                            if(Enable_Markers) World.DrawMarker(MarkerType.VerticalCylinder, AtmRange, Vector3.Zero, Vector3.Zero, new Vector3(0.65f, 0.65f, 0.65f), Color.Lime);
                            // This 3-unit range governs the prompt, starting a walk, and keeping
                            // NearAtm true. NearAtm becomes true if any model in the list has a
                            // machine in range this tick.
                            if (GetDistance_VDIST2(Game.Player.Character.Position, AtmRange, "<", 3.0f))
                            {
                                NearAtm = true;
                                if (!GUIOn)
                                {
                                    // Help text lasts only for the frame it is drawn in, so it is
                                    // redrawn on every tick while the player is in range and the
                                    // GUI is closed.
                                    DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ Use ATM");
                                }
                                // WalkingToAtm is shared across all models in the loop, so only
                                // one walk runs at a time.
                                if (!GUIOn && !WalkingToAtm)
                                {
                                    if (Game.IsControlJustPressed(Control.Context))
                                    {
                                        WalkingToAtm = true;
                                    }
                                }
                                // Once started, the walk goes on each tick until the player is
                                // within 1.25 units. Leaving the 3-unit range ends it (below).
                                if (WalkingToAtm)
                                {
                                    if (GetDistance_VDIST2(Game.Player.Character.Position, AtmRange, "<", 1.25f))
                                    {
                                        WalkingToAtm = false;
                                        EnterATM(Atm);
                                    }
                                    else
                                    {
                                        // The go-to task is issued again once every 25 ticks of
                                        // walking. WalkTimer is not reset when a walk starts, so
                                        // the first task may come sooner than 25 ticks.
                                        if (WalkTimer >= 24)
                                        {
                                            WalkTimer = 0;
                                            Function.Call(Hash.TASK_GO_TO_COORD_ANY_MEANS, Game.Player.Character, AtmRange.X, AtmRange.Y, AtmRange.Z, 1.0f, 20000, 1.0f, 512, Atm.Heading);
                                        }
                                        else
                                        {
                                            WalkTimer += 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (Enable_ATM_use)
            {
                // Same steps as the loop above, but only for Fleeca ATM props.
                Vector3 pos = Game.Player.Character.Position;

                Prop Atm = Function.Call<Prop>(Hash.GET_CLOSEST_OBJECT_OF_TYPE, pos.X, pos.Y, pos.Z, 30.0f, Function.Call<int>(Hash.GET_HASH_KEY, "prop_fleeca_atm"), 0, 0, 0);
                if (Atm != null)
                {
                    if (GetDistance_VDIST2(Game.Player.Character.Position, Atm.Position, "<", 30.0f))
                    {
                        Vector3 AtmRange = Atm.GetOffsetPosition(new Vector3(0, -0.8f, 0));
                        AtmRange = new Vector3(AtmRange.X, AtmRange.Y, World.GetGroundHeight(new Vector3(AtmRange.X, AtmRange.Y, AtmRange.Z + 1.00f)));
                        if (Enable_Markers) World.DrawMarker(MarkerType.VerticalCylinder, AtmRange, Vector3.Zero, Vector3.Zero, new Vector3(0.65f, 0.65f, 0.65f), Color.Lime);
                        if (GetDistance_VDIST2(Game.Player.Character.Position, AtmRange, "<", 3.0f))
                        {
                            NearAtm = true;
                            if (!GUIOn)
                            {
                                DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ Use ATM");
                            }
                            if (!GUIOn  && !WalkingToAtm)
                            {
                                if (Game.IsControlJustPressed(Control.Context))
                                {
                                    WalkingToAtm = true;
                                }
                            }
                            if (WalkingToAtm)
                            {
                                if (GetDistance_VDIST2(Game.Player.Character.Position, AtmRange, "<", 1.25f))
                                {
                                    WalkingToAtm = false;
                                    EnterATM(Atm);
                                }
                                else
                                {
                                    if(WalkTimer >= 24)
                                    {
                                        WalkTimer = 0;
                                        Function.Call(Hash.TASK_GO_TO_COORD_ANY_MEANS, Game.Player.Character, AtmRange.X, AtmRange.Y, AtmRange.Z, 1.0f, 20000, 1.0f, 512, Atm.Heading);
                                    }
                                    else
                                    {
                                        WalkTimer += 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Leaving the 3-unit range of every machine ends a walk that hasn't arrived.
            if (!NearAtm) { WalkingToAtm = false; }

            // Waits for the entry scene to finish. Phase 1.0 means the animation has played
            // through.
            if (PlayingAnim)
            {
                if (Function.Call<float>(Hash.GET_SYNCHRONIZED_SCENE_PHASE, EnterScene) >= 1.0f)
                {

                    if (CreditCard != null)
                    {
                        CreditCard.Delete();
                    }

                    PlayingAnim = false;
                    IsUsingAtm = true;
                    // Puts the GUI on its loading screen with 36 bars, starting at bar 1 and
                    // ending 250 ms from now, then turns it on. These are the same fields that
                    // loadMenu sets.
                    LoadingBarTime = GTA.Game.GameTime + 250;
                    CurrentScreen = GUI.GUIScreen.Loading;
                    LoadingBars = 36;
                    CurrentLoadingBar = 1;
                    ActualLoadingBar = 1;
                    GUIOn = true;
                }
            }

            // The phone needs this call every tick for the contact to work.
            ifruit.Update();
            if (firstTime) { firstTime = false; }
        }

        public void Check()
        {
        }

        /// <summary>
        /// Plays a beep and posts a message to the feed. The avatar string is passed as both the
        /// texture dictionary and the texture name.
        /// </summary>
        public static void TextNotification(string avatar, string author, string title, string message)
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
            Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message); // message
            Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, avatar, avatar, true, 0, title, author); // text
        }


        /// <summary>
        /// Builds the help text in pieces of up to 99 characters: a 150-character text is added as
        /// 99 and then 51.
        /// </summary>
        public static void DisplayHelpTextThisFrame(String helpText)
        {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "CELL_EMAIL_BCON");
            int maxlen = 99;
            int idx = 0;
            while (idx < helpText.Length)
            {
                Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, helpText.Substring(idx, Math.Min(maxlen, helpText.Length - idx)));
                idx += maxlen;
            }
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 0, 1);
        }

        /// <summary>
        /// Reads an amount of up to 12 characters and moves it from the player's cash into the
        /// current account. If the text is not a whole number, int.Parse throws, and the empty
        /// catch leaves both cash and balances unchanged.
        /// </summary>
        private void Deposit()
        {
            // An empty answer skips the rest with no change.
            string input = Game.GetUserInput(WindowTitle.CELL_EMAIL_BOD, "", 12);

            try
            {
                if (input != "")
                {
                    int deposit = int.Parse(input);
                    if (deposit <= Game.Player.Money)
                    {
                        // Only the amount just typed goes into MoneyStored here; the sum is built
                        // below.
                        MoneyStored = int.Parse(input);
                        Game.Player.Money -= int.Parse(input);
                        // Adds to the stored value for the account in currentbank (keys are
                        // numbered from 1) and saves right away.
                        float AccountMoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + (currentbank + 1) + "]", AccountBalances[currentbank]);
                        Config.SetValue<float>("ADDON2", "MONEYSTORED[" + (currentbank + 1) + "]", MoneyStored + AccountMoneyStored);
                        AccountBalances[currentbank] = (int)(MoneyStored + AccountMoneyStored);
                        Config.Save();


                    }
                    else
                    {
                        GTA.UI.Notification.Show("Office Assistant : boss you dont have that amount of money to deposit: value: " + int.Parse(input));
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves an amount from the current account into the player's cash. The same parsing and
        /// empty-input handling as Deposit apply.
        /// </summary>
        private void Withdrawl()
        {
            string input = Game.GetUserInput(WindowTitle.CELL_EMAIL_BOD, "", 12);

            try
            {
                if (input != "")
                {
                    int withdrawal = int.Parse(input);
                    // The amount is checked against the balance of the account in currentbank.
                    if (withdrawal <= AccountBalances[currentbank])
                    {
                        // The new balance is the file's stored value minus the amount. For a
                        // stored 1250 and a withdrawal of 250, both the file and the list end at
                        // 1000.
                        MoneyStored = Config.GetValue<float>("ADDON2", "MONEYSTORED[" + (currentbank + 1) + "]", AccountBalances[currentbank]) - int.Parse(input);
                        Game.Player.Money += int.Parse(input);

                        Config.SetValue<float>("ADDON2", "MONEYSTORED[" + (currentbank + 1) + "]", MoneyStored);
                        AccountBalances[currentbank] = (int)MoneyStored;
                        Config.Save();
                    }
                    else
                    {
                        GTA.UI.Notification.Show("Office Assistant : boss you dont have that amount of money stored to withdraw, value: " + AccountBalances[currentbank]);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Handler for answering the phone contact. It closes the phone and opens the GUI on its
        /// loading screen, without playing the ATM animation. Unlike the ATM path, it does not set
        /// IsUsingAtm.
        /// </summary>
        public void loadMenu(iFruitContact contact)
        {
            ifruit.Close();
            CurrentScreen = GUIScreen.Loading;
            LoadingBars = 36;
            CurrentLoadingBar = 1;
            ActualLoadingBar = 1;
            GUIOn = true;
        }

    }

}
