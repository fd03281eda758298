/*
 * Runs a game script where the player buys a lab building, buys upgrades that add interior props
 * and spawned workers, runs eight-hour production shifts, and drives the output to a drop-off
 * point for cash. State lives in an INI file. modTick reloads prices and ownership flags from that
 * file on every tick. Each purchase rewrites the file by swapping a key's false text for true, so
 * in-memory flags change only on the tick after a purchase. A shift adds random grams to
 * cocainMake and calls deliverDrugs. Reaching the drop-off in a vehicle calls endDelivery, which
 * pays and resets the count.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using NativeUI;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CocainBusiness
{
    /// <summary>
    /// The constructor wires the menu, the map blip and the event handlers. All later work happens
    /// in the Tick, KeyDown and menu-select callbacks.
    /// </summary>
    public class CocainBusiness : Script
    {
        //Menu
        private MenuPool modMenuPool;
        /// <summary>
        /// The only menu in modMenuPool. It opens with E at the station, and its select events go
        /// to onMainMenuItemSelect, which tells the items apart by reference.
        /// </summary>
        private UIMenu mainMenu;
        /// <summary>
        /// Selecting this item runs a shift instead of buying anything.
        /// </summary>
        private UIMenuItem startWork;
        /// <summary>
        /// buyUpdate1 to buyUpdate5 buy the worker tiers saved under uw1 to uw5. Their labels carry
        /// the prices as read in the constructor.
        /// </summary>
        private UIMenuItem buyUpdate1;
        private UIMenuItem buyUpdate2;
        private UIMenuItem buyUpdate3;
        private UIMenuItem buyUpdate4;
        private UIMenuItem buyUpdate5;
        /// <summary>
        /// Buys the guard upgrade, saved under su.
        /// </summary>
        private UIMenuItem secUpdate;
        /// <summary>
        /// Buys the equipment upgrade, saved under pu. It spawns props but no peds.
        /// </summary>
        private UIMenuItem productUpdate;
        /// <summary>
        /// Divider only. Selecting it matches no branch in the handler, so nothing happens.
        /// </summary>
        private UIMenuItem seperator1;

        //Config
        private ScriptSettings config;
        /// <summary>
        /// Prices from the SETTINGS section: 1 to 5 are the worker tiers, 6 is security and 7 is
        /// production. modTick reloads them every tick, so an INI edit changes the amount charged
        /// without a restart.
        /// </summary>
        private int update1Price;
        private int update2Price;
        private int update3Price;
        private int update4Price;
        private int update5Price;
        private int update6Price;
        private int update7Price;
        /// <summary>
        /// Relative path, used both by ScriptSettings and by the manual read-and-rewrite in the
        /// purchase code. The file must already hold lines such as uw1=false for a purchase to be
        /// saved.
        /// </summary>
        string _saveFile = "scripts\\CocainBusiness.ini";
        /// <summary>
        /// These flags mirror the SAVE section and are overwritten from the file on every tick.
        /// Setting them in code lasts at most one frame; change the file instead.
        /// </summary>
        bool _isBought;
        bool _updateWorker1;
        bool _updateWorker2;
        bool _updateWorker3;
        bool _updateWorker4;
        bool _updateWorker5;
        bool _securityUpdate;
        bool _prodUpdate;
        /// <summary>
        /// Each holds the last random roll for its tier. Only the running total in cocainMake is
        /// used afterwards.
        /// </summary>
        int rndZahlU;
        int rndZahlU1;
        int rndZahlU2;
        int rndZahlU3;
        int rndZahlU4;
        int rndZahlU5;
        int rndZahlSec;
        int rndZahlProd;
        /// <summary>
        /// Payout per gram in endDelivery. For example, 300 grams pays 300 * 70 = 21000.
        /// </summary>
        int _priceGram = 70;
        /// <summary>
        /// Grams waiting for delivery. Shifts add to it and only endDelivery resets it to zero, so
        /// two shifts before one delivery are paid together.
        /// </summary>
        int cocainMake = 0;
        /// <summary>
        /// The van spawned by deliverDrugs. It is deleted when a new shift replaces it or when
        /// endDelivery finishes.
        /// </summary>
        private Vehicle speedo;
        /// <summary>
        /// True while a delivery is open, so that modTick draws the cone at blipCoords.
        /// </summary>
        bool drawMarkerSell = false;
        /// <summary>
        /// True between deliverDrugs and endDelivery. It gates the drop-off check in modTick and
        /// tells deliverDrugs to clear an earlier van and blip first.
        /// </summary>
        bool isRunning;

        // Settings
        private Vector3 cw1Coord = new Vector3(1087.31f, -3194.33f, -38.99f);
        /// <summary>
        /// teleportRoom, teleportOutside and cw1Coord (the menu station) are trigger points, each
        /// matched within 1.0 unit by its IsCoordNear helper.
        /// </summary>
        private Vector3 teleportRoom = new Vector3(1088.68f, -3187.7f, -38.99f);
        private Vector3 teleportOutside = new Vector3(124.53f, -1676.14f, 29.42f);
        /// <summary>
        /// Where endDelivery places the player during the hand-over fade.
        /// </summary>
        private Vector3 teleportAfterDelivery = new Vector3(499.71f, -1314.32f, 28.23f);
        /// <summary>
        /// Assigned once in the constructor, which is why it can be readonly. modTick polls it for
        /// the buy, enter and leave prompts, while onKeyDown tests Keys.E directly.
        /// </summary>
        private readonly Keys useKey;
        /// <summary>
        /// Teleport destinations. They hold the same values as teleportRoom and teleportOutside, so
        /// each arrival point lies inside the 1.0 radius of the trigger that leads back.
        /// </summary>
        private Vector3 teleportRoomT = new Vector3(1088.68f, -3187.7f, -38.99f);
        private Vector3 teleportOutsideT = new Vector3(124.53f, -1676.14f, 29.42f);
        /// <summary>
        /// Map icon for the building. setupBlip creates it once, and no code here removes it.
        /// </summary>
        private Blip houseBlip;
        /// <summary>
        /// Route blip for the active delivery. deliverDrugs recreates it; endDelivery or a later
        /// deliverDrugs removes it.
        /// </summary>
        private Blip blip;
        /// <summary>
        /// cbPos, cbPosInside and cbPosWork are the yellow ground rings drawn every tick. They
        /// share x and y (or nearly so) with the triggers but sit 0.82 to 1.0 unit lower.
        /// </summary>
        private Vector3 cbPos = new Vector3(124.53f, -1676.14f, 28.6f);
        private Vector3 cbPosInside = new Vector3(1088.68f, -3187.7f, -39.99f);
        private Vector3 cbPosWork = new Vector3(1087.14f, -3194.3f, -39.99f);
        /// <summary>
        /// Drop-off point. It is the target of the route blip and the cone marker, and
        /// IsCoordNearDelivery matches it within 3.0 units.
        /// </summary>
        private Vector3 blipCoords = new Vector3(499.02f, -1337.55f, 29.32f);
        /// <summary>
        /// Tier 1 uses ped and ped1, tier 2 ped2/ped3, tier 3 ped4/ped5, tier 4 ped6, tier 5 ped7,
        /// and security ped8 to ped10. They exist only while the player is inside: entry spawns
        /// them and leaving or starting a shift deletes them, using the same flags.
        /// </summary>
        private Ped ped;
        private Ped ped1;
        private Ped ped2;
        private Ped ped3;
        private Ped ped4;
        private Ped ped5;
        private Ped ped6;
        private Ped ped7;
        private Ped ped8;
        private Ped ped9;
        private Ped ped10;
        /// <summary>
        /// Spawn spots. Each matches the ped field with the same suffix.
        /// </summary>
        private Vector3 pedPos = new Vector3(1090.32f, -3196.69f, -39.99f);
        private Vector3 ped1Pos = new Vector3(1090.29f, -3194.84f, -39.99f);
        private Vector3 ped2Pos = new Vector3(1092.95f, -3196.6f, -38.99f);
        private Vector3 ped3Pos = new Vector3(1092.93f, -3194.88f, -38.99f);
        private Vector3 ped4Pos = new Vector3(1095.55f, -3196.7f, -38.99f);
        private Vector3 ped5Pos = new Vector3(1095.37f, -3194.9f, -38.99f);
        private Vector3 ped6Pos = new Vector3(1099.54f, -3194.2f, -38.99f);
        private Vector3 ped7Pos = new Vector3(1101.9f, -3193.73f, -38.99f);
        private Vector3 ped8Pos = new Vector3(1103.67f, -3197.43f, -39.99f);
        private Vector3 ped9Pos = new Vector3(1087.17f, -3198.21f, -39.99f);
        private Vector3 ped10Pos = new Vector3(1090.2f, -3190.94f, -39.99f);

        /// <summary>
        /// Prices are read before the items are built because each label embeds its price as text.
        /// The menu is built only here, so later INI price changes alter the amount charged but not
        /// the label. Interval 0 asks the host to call modTick as often as it can.
        /// </summary>
        public CocainBusiness()
        {
            // Load Config
            config = ScriptSettings.Load(_saveFile);
            // GetValue returns the given default when the key is missing, for example 50000 for
            // Upgrade1.
            update1Price = config.GetValue<int>("SETTINGS", "Upgrade1", 50000); 
            update2Price = config.GetValue<int>("SETTINGS", "Upgrade2", 100000); 
            update3Price = config.GetValue<int>("SETTINGS", "Upgrade3", 150000); 
            update4Price = config.GetValue<int>("SETTINGS", "Upgrade4", 250000); 
            update5Price = config.GetValue<int>("SETTINGS", "Upgrade5", 400000); 
            update6Price = config.GetValue<int>("SETTINGS", "Upgrade6", 650000); 
            update7Price = config.GetValue<int>("SETTINGS", "Upgrade7", 1000000); 

            
            // Instancing
            modMenuPool = new MenuPool();            
            mainMenu = new UIMenu("Cocain Business", "Manage your business");
            // Only menus added to the pool are drawn and driven by ProcessMenus in modTick.
            modMenuPool.Add(mainMenu);

            // Start Monitoring
            startWork = new UIMenuItem("Start monitoring (8 hours)");
            mainMenu.AddItem(startWork);

            // Main menu
            seperator1 = new UIMenuItem("---------------------------------");
            mainMenu.AddItem(seperator1);

            // The spaces only pad the label so the green price stands apart from the title; they
            // carry no meaning.
            buyUpdate1 = new UIMenuItem("Lab Upgrade #1                                    ~g~" + update1Price.ToString() + "$");
            mainMenu.AddItem(buyUpdate1);

            buyUpdate2 = new UIMenuItem("Lab Upgrade #2                                  ~g~" + update2Price.ToString() + "$");
            mainMenu.AddItem(buyUpdate2);

            buyUpdate3 = new UIMenuItem("Lab Upgrade #3                                  ~g~" + update3Price.ToString() + "$");
            mainMenu.AddItem(buyUpdate3);

            buyUpdate4 = new UIMenuItem("Lab Upgrade #4                                 ~g~" + update4Price.ToString() + "$");
            mainMenu.AddItem(buyUpdate4);

            buyUpdate5 = new UIMenuItem("Lab Upgrade #5                                 ~g~" + update5Price.ToString() + "$");
            mainMenu.AddItem(buyUpdate5);

            secUpdate = new UIMenuItem("Security Upgrade                               ~g~" + update6Price.ToString() + "$");
            mainMenu.AddItem(secUpdate);

            productUpdate = new UIMenuItem("Production Upgrade                         ~g~" + update7Price.ToString() + "$");
            mainMenu.AddItem(productUpdate);
            

            // One handler serves every item and compares the selected item against each field.
            mainMenu.OnItemSelect += onMainMenuItemSelect;
            

            // Create blip
            setupBlip();

            // Overide Controlls
            useKey = Keys.E;

            // Tick
            Interval = 0;
            // modTick does the per-frame work: config reload, markers, prompts, teleports and the
            // delivery check. onKeyDown only opens the menu.
            Tick += modTick;
            KeyDown += onKeyDown;
        }

        /// <summary>
        /// Each item gets its own if, not else-if, but only one can match a selection. Purchases
        /// charge money, spawn props and peds at once, and then save to the INI. The matching flag
        /// flips only on the next tick, when modTick rereads the file.
        /// </summary>
        private void onMainMenuItemSelect(UIMenu sender, UIMenuItem item, int index)
        {
            if (item == startWork)
            {
                // With no upgrade owned, a basic shift yields r.Next(10, 50), which is 10 to 49
                // grams because the upper bound is exclusive.
                if (!_updateWorker1 && !_updateWorker2 && !_updateWorker3 && !_updateWorker4 && !_updateWorker5 && !_prodUpdate && !_securityUpdate)
                {
                    Random r = new Random();
                    rndZahlU = r.Next(10, 50);
                    cocainMake += rndZahlU;

                    // The menu is hidden before the fade and the blocking 2500 ms wait.
                    mainMenu.Visible = false;

                    Game.FadeScreenOut(2500);
                    Script.Wait(2500);
                    // Advances the in-game clock by eight hours, matching the item label.
                    Function.Call(Hash.ADD_TO_CLOCK_TIME, 8, 0, 0);

                    // Spawns the van a few units from teleportOutsideT, which is where the player
                    // is placed on the next line.
                    deliverDrugs();

                    Game.Player.Character.Position = teleportOutsideT;
                    buyNotify("Take the product inside the Mule to the port.");
                    // Shows the running total, which includes grams from earlier shifts that were
                    // not yet delivered.
                    UI.Notify("You produced: ~g~" + cocainMake.ToString() + " ~w~grams today!");

                    Game.FadeScreenIn(2500);
                    Script.Wait(10);

                }
                else
                {
                    // Owned tiers stack and each adds its own range. With tiers 1 and 2 owned, a
                    // shift yields 50–99 plus 100–249, so 150 to 348 grams. Once any upgrade is
                    // owned, the basic 10–49 roll is not added.
                    if (_updateWorker1)
                    {
                        Random r1 = new Random();
                        rndZahlU1 = r1.Next(50, 100);
                        cocainMake += rndZahlU1;

                        // The shift ends with the player outside, so this tier's peds are deleted
                        // here. The next entry respawns them from the flags.
                        ped.Delete();
                        ped1.Delete();

                        Script.Wait(10);
                    }
                    if (_updateWorker2)
                    {
                        Random r2 = new Random();
                        rndZahlU2 = r2.Next(100, 250);
                        cocainMake += rndZahlU2;

                        ped2.Delete();
                        ped3.Delete();

                        Script.Wait(10);
                    }
                    if (_updateWorker3)
                    {
                        Random r3 = new Random();
                        rndZahlU3 = r3.Next(250, 500);
                        cocainMake += rndZahlU3;

                        ped4.Delete();
                        ped5.Delete();

                        Script.Wait(10);
                    }
                    if (_updateWorker4)
                    {
                        Random r4 = new Random();
                        rndZahlU4 = r4.Next(500, 1000);
                        cocainMake += rndZahlU4;

                        // Tier 4 has a single worker.
                        ped6.Delete();

                        Script.Wait(10);
                    }
                    if (_updateWorker5)
                    {
                        Random r5 = new Random();
                        rndZahlU5 = r5.Next(1000, 2000);
                        cocainMake += rndZahlU5;

                        ped7.Delete();

                        Script.Wait(10);
                    }
                    // Security adds 2000–2999 grams and removes its three guards.
                    if (_securityUpdate)
                    {
                        Random r6 = new Random();
                        rndZahlSec = r6.Next(2000, 3000);
                        cocainMake += rndZahlSec;

                        ped8.Delete();
                        ped9.Delete();
                        ped10.Delete();

                        Script.Wait(10);
                    }
                    // Production has no peds, so only its 3000–4999 grams are added.
                    if(_prodUpdate)
                    {
                        Random r7 = new Random();
                        rndZahlProd = r7.Next(3000, 5000);
                        cocainMake += rndZahlProd;

                        Script.Wait(10);
                    }
                    // From here on the steps match the basic branch: hide, fade, add eight hours,
                    // open the delivery, move outside and report.
                    mainMenu.Visible = false;

                    Game.FadeScreenOut(2500);
                    Script.Wait(2500);
                    Function.Call(Hash.ADD_TO_CLOCK_TIME, 8, 0, 0);

                    deliverDrugs();

                    Game.Player.Character.Position = teleportOutsideT;
                    buyNotify("Take the product inside the Speedo to the port.");
                    UI.Notify("Your workers produced: ~g~" + cocainMake.ToString() + " ~w~grams today!");

                    Game.FadeScreenIn(2500);
                    Script.Wait(10);
                }

            }
            // Every purchase branch follows one pattern. Ownership is checked before money, so an
            // owned item is never charged, but the flag tested is the one loaded on the last tick.
            if(item == buyUpdate1)
            { 
                if (_updateWorker1)
                {
                    UI.Notify("~r~You bought that already.");
                }
                else
                {
                    // The test is >=, so exact funds suffice: 50000 at the default price leaves a
                    // balance of 0.
                    if (Game.Player.Money >= update1Price)
                    {
                        Game.Player.Money -= update1Price;
                        buyNotify("Your new employees and materials were delivered! Always a pleasure to do business with you!");
                        // Tier 1 enables its prop here because workerUpdate1 has no prop call.
                        // buyBuilding also enables coke_cut_01 on every entry.
                        Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_cut_01");

                        // Update worker state
                        workerUpdate1();

                        // Edit ini file                
                        var file2 = System.IO.File.OpenText(_saveFile);
                        // Saves by reading the whole INI, replacing the exact text uw1=false and
                        // writing it back. The line must read exactly so, with no spaces or other
                        // case, for the flag to become true on reload.
                        var content = file2.ReadToEnd();
                        file2.Close();
                        var oldLine = "uw1=false";
                        var newLine = "uw1=true";
                        content = content.Replace(oldLine, newLine);
                        // CreateText truncates the file before writing, which is why the reader
                        // above is closed first.
                        var file = System.IO.File.CreateText(_saveFile);
                        file.Write(content);
                        file.Close();

                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
                    }
                    else
                    {
                        // Failure plays a different frontend sound from the confirm beep, and no
                        // money or state changes.
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "OTHER_TEXT", "HUD_AWARDS");
                        UI.Notify("~r~You do not have enough money.");
                    }
                }
                
            }

            if (item == buyUpdate2)
            {
                if(_updateWorker2)
                {
                    UI.Notify("~r~You bought that already.");
                }
                else
                { 
                    if (Game.Player.Money >= update2Price)
                    {
                        Game.Player.Money -= update2Price;
                        buyNotify("Your new employees and materials were delivered! Always a pleasure to do business with you!");

                        // Update worker state
                        workerUpdate2();

                        // Edit ini file                
                        var file2 = System.IO.File.OpenText(_saveFile);
                        var content = file2.ReadToEnd();
                        file2.Close();
                        // The same exact-text rewrite as tier 1, for key uw2.
                        var oldLine = "uw2=false";
                        var newLine = "uw2=true";
                        content = content.Replace(oldLine, newLine);
                        var file = System.IO.File.CreateText(_saveFile);
                        file.Write(content);
                        file.Close();

                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
                    }
                    else
                    {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "OTHER_TEXT", "HUD_AWARDS");
                        UI.Notify("~r~You do not have enough money.");
                    }
                }
            }

            if (item == buyUpdate3)
            {
                if(_updateWorker3)
                {
                    UI.Notify("~r~You bought that already.");
                }
                else
                { 
                    if (Game.Player.Money >= update3Price)
                    {
                        Game.Player.Money -= update3Price;
                        buyNotify("Your new employees and materials were delivered! Always a pleasure to do business with you!");

                        // Update worker state
                        workerUpdate3();

                        // Edit ini file                
                        var file2 = System.IO.File.OpenText(_saveFile);
                        var content = file2.ReadToEnd();
                        file2.Close();
                        var oldLine = "uw3=false";
                        var newLine = "uw3=true";
                        content = content.Replace(oldLine, newLine);
                        var file = System.IO.File.CreateText(_saveFile);
                        file.Write(content);
                        file.Close();

                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
                    }
                    else
                    {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "OTHER_TEXT", "HUD_AWARDS");
                        UI.Notify("~r~You do not have enough money.");
                    }
                }
            }
            if (item == buyUpdate4)
            {
                if(_updateWorker4)
                {
                    UI.Notify("~r~You bought that already.");
                }
                else
                { 
                    if (Game.Player.Money >= update4Price)
                    {
                        Game.Player.Money -= update4Price;
                        buyNotify("Your new employees and materials were delivered! Always a pleasure to do business with you!");

                        // Update worker state
                        workerUpdate4();

                        // Edit ini file                
                        var file2 = System.IO.File.OpenText(_saveFile);
                        var content = file2.ReadToEnd();
                        file2.Close();
                        var oldLine = "uw4=false";
                        var newLine = "uw4=true";
                        content = content.Replace(oldLine, newLine);
                        var file = System.IO.File.CreateText(_saveFile);
                        file.Write(content);
                        file.Close();

                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
                    }
                    else
                    {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "OTHER_TEXT", "HUD_AWARDS");
                        UI.Notify("~r~You do not have enough money.");
                    }
                }
            }
            if (item == buyUpdate5)
            {
                if(_updateWorker5)
                {
                    UI.Notify("~r~You bought that already.");
                }
                else
                { 
                    if (Game.Player.Money >= update5Price)
                    {
                        Game.Player.Money -= update5Price;
                        buyNotify("Your new employees and materials were delivered! Always a pleasure to do business with you!");

                        // Update worker state
                        workerUpdate5();

                        // Edit ini file                
                        var file2 = System.IO.File.OpenText(_saveFile);
                        var content = file2.ReadToEnd();
                        file2.Close();
                        var oldLine = "uw5=false";
                        var newLine = "uw5=true";
                        content = content.Replace(oldLine, newLine);
                        var file = System.IO.File.CreateText(_saveFile);
                        file.Write(content);
                        file.Close();

                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
                    }
                    else
                    {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "OTHER_TEXT", "HUD_AWARDS");
                        UI.Notify("~r~You do not have enough money.");
                    }
                }
            }
            // Security enables two props and spawns three guards. It is saved under su.
            if(item == secUpdate)
            {
                if(_securityUpdate)
                {
                    UI.Notify("~r~You bought that already.");
                }
                else
                { 
                    if (Game.Player.Money >= update6Price)
                    {
                        Game.Player.Money -= update6Price;
                        buyNotify("Your guards and equipment were delivered! Always a pleasure to do business with you!");

                        // Update security state
                        securityUpdate();

                        // Edit ini file                
                        var file2 = System.IO.File.OpenText(_saveFile);
                        var content = file2.ReadToEnd();
                        file2.Close();
                        var oldLine = "su=false";
                        var newLine = "su=true";
                        content = content.Replace(oldLine, newLine);
                        var file = System.IO.File.CreateText(_saveFile);
                        file.Write(content);
                        file.Close();

                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
                    }
                    else
                    {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "OTHER_TEXT", "HUD_AWARDS");
                        UI.Notify("~r~You do not have enough money.");
                    }
                }
            }
            // Production only enables props and is saved under pu.
            if(item == productUpdate)
            {
                if(_prodUpdate)
                {
                    UI.Notify("~r~You bought that already.");
                }
                else
                { 
                    if (Game.Player.Money >= update7Price)
                    {
                        Game.Player.Money -= update7Price;
                        buyNotify("Your new and better equipment was delivered! Always a pleasure to do business with you!");

                        // Update prod state
                        prodUpdate();

                        // Edit ini file                
                        var file2 = System.IO.File.OpenText(_saveFile);
                        var content = file2.ReadToEnd();
                        file2.Close();
                        var oldLine = "pu=false";
                        var newLine = "pu=true";
                        content = content.Replace(oldLine, newLine);
                        var file = System.IO.File.CreateText(_saveFile);
                        file.Write(content);
                        file.Close();

                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CONFIRM_BEEP", "HUD_MINI_GAME_SOUNDSET");
                    }
                    else
                    {
                        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "OTHER_TEXT", "HUD_AWARDS");
                        UI.Notify("~r~You do not have enough money.");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the menu when E is pressed within 1.0 unit of cw1Coord. It acts only while no pool
        /// menu is open.
        /// </summary>
        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // Check if in building
            if (IsCoordNearStation(Game.Player.Character.Position))
            {
                if (e.KeyCode == Keys.E && !modMenuPool.IsAnyMenuOpen())
                {
                    mainMenu.Visible = !mainMenu.Visible;
                }
            }
            
        }

        private bool IsCoordNearStation(Vector3 coords)
        {           
            return coords.DistanceTo(cw1Coord) < 1.0f;
        }

        private bool IsCoordNearTelRoom(Vector3 coords)
        {
            return coords.DistanceTo(teleportRoom) < 1.0f;
        }

        private bool IsCoordNearTelOut(Vector3 coords)
        {
            return coords.DistanceTo(teleportOutside) < 1.0f;
        }

        /// <summary>
        /// Uses 3.0 units, three times the other triggers. modTick checks it only while the player
        /// is in a vehicle.
        /// </summary>
        private bool IsCoordNearDelivery(Vector3 coords)
        {
            return coords.DistanceTo(blipCoords) < 3.0f;
        }

        /// <summary>
        /// Order matters: the config comes first so the flags are current for the prompts below,
        /// and ProcessMenus runs every frame to keep the menu drawn. Script.Wait inside a branch
        /// pauses this script, so no other branch runs during a fade.
        /// </summary>
        private void modTick(object sender, EventArgs e)
        {
            // Update Config
            config = ScriptSettings.Load(_saveFile);
            update1Price = config.GetValue<int>("SETTINGS", "Upgrade1", 50000);
            update2Price = config.GetValue<int>("SETTINGS", "Upgrade2", 100000);
            update3Price = config.GetValue<int>("SETTINGS", "Upgrade3", 150000);
            update4Price = config.GetValue<int>("SETTINGS", "Upgrade4", 250000);
            update5Price = config.GetValue<int>("SETTINGS", "Upgrade5", 400000);
            update6Price = config.GetValue<int>("SETTINGS", "Upgrade6", 650000);
            update7Price = config.GetValue<int>("SETTINGS", "Upgrade7", 1000000);
            // Missing SAVE keys read as false, so a fresh file starts with nothing owned.
            _isBought = config.GetValue<bool>("SAVE", "ib", false);
            _updateWorker1 = config.GetValue<bool>("SAVE", "uw1", false);
            _updateWorker2 = config.GetValue<bool>("SAVE", "uw2", false);
            _updateWorker3 = config.GetValue<bool>("SAVE", "uw3", false);
            _updateWorker4 = config.GetValue<bool>("SAVE", "uw4", false);
            _updateWorker5 = config.GetValue<bool>("SAVE", "uw5", false);
            _securityUpdate = config.GetValue<bool>("SAVE", "su", false);
            _prodUpdate = config.GetValue<bool>("SAVE", "pu", false);

            // Marker
            World.DrawMarker(MarkerType.HorizontalCircleFat, cbPos, new Vector3(), new Vector3(), new Vector3(1.0f, 1.0f, 1.0f), Color.Yellow);
            World.DrawMarker(MarkerType.HorizontalCircleFat, cbPosInside, new Vector3(), new Vector3(), new Vector3(1.0f, 1.0f, 1.0f), Color.Yellow); 
            World.DrawMarker(MarkerType.HorizontalCircleFat, cbPosWork, new Vector3(), new Vector3(), new Vector3(1.0f, 1.0f, 1.0f), Color.Yellow);
            // The cone marks the drop-off only while a delivery is open.
            if (drawMarkerSell == true)
            {
                World.DrawMarker(MarkerType.UpsideDownCone, blipCoords, new Vector3(), new Vector3(), new Vector3(1.0f, 1.0f, 1.0f), Color.Yellow);
            }
            // And menupool tick
            if (modMenuPool != null) modMenuPool.ProcessMenus();

            
            // Station
            if (IsCoordNearStation(Game.Player.Character.Position))
            {
                // The prompt shows every frame the player stands within range of the station.
                UI.ShowHelpMessage("~w~Manage your business " + "~INPUT_CONTEXT~", 1, false);
            }

            // Enter teleport
            if (IsCoordNearTelOut(Game.Player.Character.Position))
            {
                // Buying is polled with IsKeyPressed rather than the KeyDown event. The 150000
                // price is fixed here and in the prompt text, not read from the INI.
                if (_isBought == false)
                {
                    UI.ShowHelpMessage("~w~Buy this building with the basic equipment of a laboratory for " + "~r~" + "150.000$" + " ~INPUT_CONTEXT~", 1, false);

                    if (Game.IsKeyPressed(useKey))
                    {
                        if (Game.Player.Money >= 150000)
                        {
                            // After charging, saving ownership needs the exact text ib=false in
                            // the file, as with the upgrades.
                            Game.Player.Money -= 150000;

                            // Update ib state              
                            var file2 = System.IO.File.OpenText(_saveFile);
                            var content = file2.ReadToEnd();
                            file2.Close();
                            var oldLine = "ib=false";
                            var newLine = "ib=true";
                            content = content.Replace(oldLine, newLine);
                            var file = System.IO.File.CreateText(_saveFile);
                            file.Write(content);
                            file.Close();

                            // Enables the base props and refreshes the interior before the player
                            // is moved inside.
                            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "equipment_upgrade");
                            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_cut_01");
                            Function.Call(Hash.REFRESH_INTERIOR, 247553);

                            Game.FadeScreenOut(2500);
                            Script.Wait(2500);

                            // This first entry skips the per-upgrade ped spawning that later
                            // entries do.
                            Game.Player.Character.Position = teleportRoomT;
                            buyNotify("Welcome to the big business my friend! " + "I look forward to our business!");
                            Game.FadeScreenIn(2500);

                            Script.Wait(10);
                        }
                        else
                        {                        
                            UI.Notify("You dont have enough Money!");
                        }
                    }
                }
                else
                {
                    UI.ShowHelpMessage("~w~Enter the building " + "~INPUT_CONTEXT~", 1, false);
                    if (Game.IsKeyPressed(useKey))
                    {                       
                        // Each later entry re-enables the base props and respawns the peds of
                        // every owned upgrade, because leaving deleted them.
                        buyBuilding();

                        if(_updateWorker1 == true)
                        {
                            workerUpdate1();
                        }
                        if (_updateWorker2 == true)
                        {
                            workerUpdate2();
                        }
                        if (_updateWorker3 == true)
                        {
                            workerUpdate3();
                        }
                        if (_updateWorker4 == true)
                        {
                            workerUpdate4();
                        }
                        if (_updateWorker5 == true)
                        {
                            workerUpdate5();
                        }
                        if (_securityUpdate == true)
                        {
                            securityUpdate();
                        }
                        if (_prodUpdate == true)
                        {
                            prodUpdate();
                        }


                        Game.FadeScreenOut(2500);
                        Script.Wait(2500);

                        Game.Player.Character.Position = teleportRoomT;
                        // Faces the player into the room after the teleport.
                        Game.Player.Character.Heading = 175f;

                        Game.FadeScreenIn(2500);

                        Script.Wait(10);
                    }
                }
            }

            // Teleport Inside
            if (IsCoordNearTelRoom(Game.Player.Character.Position))
            {
                // Leaving deletes the peds of owned upgrades using the same flags that entry used
                // to spawn them, which keeps the two in step.
                UI.ShowHelpMessage("~w~Leave the building " + "~INPUT_CONTEXT~", 1, false);
                if (Game.IsKeyPressed(useKey))
                {
                    if (_updateWorker1 == true)
                    {
                        ped.Delete();
                        ped1.Delete();
                    }
                    if (_updateWorker2 == true)
                    {
                        ped2.Delete();
                        ped3.Delete();
                    }
                    if (_updateWorker3 == true)
                    {
                        ped4.Delete();
                        ped5.Delete();
                    }
                    if (_updateWorker4 == true)
                    {
                        ped6.Delete();
                    }
                    if (_updateWorker5 == true)
                    {
                        ped7.Delete();
                    }
                    if (_securityUpdate == true)
                    {
                        ped8.Delete();
                        ped9.Delete();
                        ped10.Delete();
                    }

                    Game.FadeScreenOut(2500);
                    Script.Wait(2500);

                    Game.Player.Character.Position = teleportOutsideT;
                    // Faces the player away from the door outside.
                    Game.Player.Character.Heading = 195f;
                    Game.FadeScreenIn(2500);

                    Script.Wait(10);               
                }
            }

            // Check delivery
            if(isRunning == true)
            {
                // The product is handed over from a vehicle, which endDelivery takes the player
                // out of; on foot the delivery waits.
                if(IsCoordNearDelivery(Game.Player.Character.Position) && Game.Player.Character.CurrentVehicle != null)
                {
                    // endDelivery clears isRunning before its waits, so this check stays off until
                    // the next shift.
                    endDelivery();
                }
            }
            
        }
        /// <summary>
        /// Called once from the constructor. The blip marks the outside trigger and is short-range.
        /// </summary>
        public void setupBlip()
        {
            houseBlip = World.CreateBlip(teleportOutside);
            houseBlip.Scale = 1.0f;
            houseBlip.Sprite = BlipSprite.Drugs;
            houseBlip.IsFlashing = false;
            houseBlip.IsShortRange = true;
            houseBlip.Name = "Cocain business";
        }
        /// <summary>
        /// Charges nothing. It re-enables the two base props on each entry.
        /// </summary>
        public void buyBuilding()
        {            
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "equipment_upgrade");
            Function.Call(Hash.REFRESH_INTERIOR, 247553);
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_cut_01");
        }
        /// <summary>
        /// Spawns the two tier-1 workers with idle scenarios. Each call creates new peds and
        /// overwrites ped and ped1.
        /// </summary>
        public void workerUpdate1()
        {
            ped = World.CreatePed("mp_f_cocaine_01", pedPos, 358f);
            ped.Task.StartScenario("WORLD_HUMAN_COP_IDLES");
            
            ped1 = World.CreatePed("mp_f_cocaine_01", ped1Pos, 172f);
            ped1.Task.StartScenario("WORLD_HUMAN_VALET");
        }
        /// <summary>
        /// Tier 2: one prop and two workers.
        /// </summary>
        public void workerUpdate2()
        {
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_cut_02");
            ped2 = World.CreatePed("mp_f_cocaine_01", ped2Pos, 356f);
            ped2.Task.StartScenario("WORLD_HUMAN_VALET");
            
            ped3 = World.CreatePed("mp_f_cocaine_01", ped3Pos, 178f);
            ped3.Task.StartScenario("WORLD_HUMAN_COP_IDLES");
        }
        /// <summary>
        /// Tier 3: one prop and two workers.
        /// </summary>
        public void workerUpdate3()
        {
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_cut_03");
            ped4 = World.CreatePed("mp_f_cocaine_01", ped4Pos, 357f);
            ped4.Task.StartScenario("WORLD_HUMAN_COP_IDLES");
            
            ped5 = World.CreatePed("mp_f_cocaine_01", ped5Pos, 184f);
            ped5.Task.StartScenario("WORLD_HUMAN_COP_IDLES");
        }
        /// <summary>
        /// Tier 4: one prop and one worker facing 85 degrees.
        /// </summary>
        public void workerUpdate4()
        {
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_cut_04");
            ped6 = World.CreatePed("mp_f_cocaine_01", ped6Pos, 85f);
            ped6.Task.StartScenario("WORLD_HUMAN_COP_IDLES");
        }
        /// <summary>
        /// Tier 5 gives no heading, so the CreatePed overload's default is used.
        /// </summary>
        public void workerUpdate5()
        {
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_cut_05");
            ped7 = World.CreatePed("mp_f_cocaine_01", ped7Pos);
            ped7.Task.StartScenario("WORLD_HUMAN_COP_IDLES");
        }
        /// <summary>
        /// Enables two props and spawns three guards. ped10 gets a rifle with 120 rounds and no
        /// scenario; the other two run scenarios.
        /// </summary>
        public void securityUpdate()
        {
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "security_high");
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "table_equipment_upgrade");
            ped8 = World.CreatePed("a_m_m_og_boss_01", ped8Pos, 86f);
            ped8.Task.StartScenario("WORLD_HUMAN_GUARD_STAND_CASINO");
            
            
            ped9 = World.CreatePed("a_m_m_og_boss_01", ped9Pos, 93f);
            ped9.Task.StartScenario("WORLD_HUMAN_VALET");
            
            ped10 = World.CreatePed("a_m_m_og_boss_01", ped10Pos, 28f);
            ped10.Weapons.Give(WeaponHash.AssaultRifle, 120, true, true);
        }
        /// <summary>
        /// Props only. The shift code adds 3000 to 4999 grams for this upgrade.
        /// </summary>
        public void prodUpdate()
        {
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "production_upgrade");
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "set_up");
            Function.Call(Hash._ENABLE_INTERIOR_PROP, 247553, "coke_press_upgrade");
        }
        /// <summary>
        /// Posts a notification with a contact portrait and sender title, used for all trader
        /// messages. The text goes through a STRING entry so the message shows as given.
        /// </summary>
        public static void buyNotify(string message)
        {
            Function.Call(Hash._SET_NOTIFICATION_TEXT_ENTRY, "STRING");
            Function.Call(Hash._ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
            Function.Call<int>(Hash._SET_NOTIFICATION_MESSAGE_CLAN_TAG_2, "CHAR_MP_MEX_BOSS", "CHAR_MP_MEX_BOSS", false, 2, "Carlos Rivera", "Property", 1.0f, "", 0);
            Function.Call(Hash._DRAW_NOTIFICATION, 0, 1);
        }
        /// <summary>
        /// Opens a delivery: marks it running, turns on the cone, adds a yellow route blip to
        /// blipCoords and spawns a Speedo near the entrance. Both shift branches call it.
        /// </summary>
        public void deliverDrugs()
        {
            // A shift before the last delivery is done replaces its van and route blip.
            if (isRunning)
            {
                speedo.Delete();
                blip.Remove();
            }
            isRunning = true;
            Vector3 spawnPos = new Vector3(128.03f, -1679.03f, 29.48f);
            drawMarkerSell = true;
            // A fresh blip each call; the old one was removed above if a delivery was open.
            blip = World.CreateBlip(blipCoords);
            blip.Color = BlipColor.Yellow;
            blip.ShowRoute = true;
            // The van spawns at heading 138 degrees beside the entrance.
            speedo = World.CreateVehicle(VehicleHash.Speedo, spawnPos, 138f);
        }
        /// <summary>
        /// Finishes a delivery from whatever vehicle the player is in at the drop-off, which need
        /// not be the spawned van; the van is still deleted. Control is taken away across the fades
        /// and returned before payment.
        /// </summary>
        public void endDelivery()
        {
            var veh = Game.Player.Character.CurrentVehicle;
            // Marks the vehicle undriveable before the exit task starts.
            veh.IsDriveable = false;
            drawMarkerSell = false;
            Game.Player.Character.Task.LeaveVehicle(veh, LeaveVehicleFlags.None);
            // Cleared before any wait, so once this returns the modTick check stays off until
            // deliverDrugs runs again.
            isRunning = false;
            Game.Player.CanControlCharacter = false;
            // The fade runs 3500 ms but only 2500 ms is waited, so the van deletion and teleport
            // happen while the screen is still darkening.
            Game.FadeScreenOut(3500);
            Script.Wait(2500);
            speedo.Delete();
            Game.Player.Character.Position = teleportAfterDelivery;

            blip?.Remove();
            blip.ShowRoute = false;

            Game.FadeScreenIn(3500);
            Script.Wait(2500);
            Game.Player.CanControlCharacter = true;
            // For example, 150 grams at 70 per gram pays 10500.
            int wage = cocainMake * _priceGram;
            Game.Player.Money += wage;
            buyNotify("The buyer has checked the goods and already loaded them. Money has been transferred: " + "~g~" + wage.ToString() + "$");
            // Reset only after payment, so the next shift starts counting from zero.
            cocainMake = 0;
            // Clears the leave-vehicle task and any others left on the character after the
            // teleport.
            Game.Player.Character.Task.ClearAll();
        }
    }
}
