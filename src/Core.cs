/*
 * A game script that lists ped model names read from a text file in a menu, then either spawns the
 * chosen model near the player with a blue map blip or switches the player to that model. The
 * constructor hooks the tick, key and abort events, reads the menu key and the death option from
 * settings, then builds the menu. Choosing an item blocks with yields while the model streams in
 * and a loading prompt is drawn. Spawned peds are tracked in a list that the tick handler prunes
 * after they die, and aborting the script removes their remaining blips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using NativeUI;

namespace BririBex
{
    public class Core : Script
    {
        /// <summary>
        /// Set by the checkbox handler; when true, a chosen model replaces the player's model
        /// instead of spawning a ped.
        /// </summary>
        private bool _setAsPlayer;
        /// <summary>
        /// A new instance is built for each selection and disposed once the model loads; it stays
        /// null until the first selection, hence the null-conditional dispose in OnAborted.
        /// </summary>
        private Scaleform _loadingScaleform;
        private Keys _menuKey = Keys.F11;
        private bool _changeModelOnDeath = true;
        private string _pedFilePath = @".\scripts\Norrabex\Peds.txt";
        private readonly UIMenu _menu = new UIMenu(string.Empty, "Select A Model");
        private readonly MenuPool _menuPool = new MenuPool();
        /// <summary>
        /// Peds spawned by this script, kept so their blips can be removed on death or abort.
        /// </summary>
        private readonly List<Ped> _spawnedPeds = new List<Ped>();

        public Core()
        {
            Tick += OnTick;
            KeyUp += OnKeyUp;
            Aborted += OnAborted;

            // The field initializers act as defaults when the settings file lacks a key.
            ReadSettings();
            CreateMenuItems();
        }

        private void OnTick(object sender, EventArgs eventArgs)
        {
            // While the player is dead, menu processing and pruning of the list are skipped.
            if (Game.Player.Character.IsDead && _changeModelOnDeath)
            {
                int playerModel = Game.Player.Character.Model.Hash;

                // After the swap the model is PLAYER_ONE, so later ticks return here and the swap
                // happens once per death.
                if (playerModel == Game.GenerateHash("PLAYER_ZERO") || playerModel == Game.GenerateHash("PLAYER_TWO") || playerModel == Game.GenerateHash("PLAYER_ONE"))
                    return;

                Model playerOneModel = new Model("PLAYER_ONE");
                playerOneModel.Request();

                // Yields each frame until the model streams in, so this tick does not finish until
                // then.
                while (!playerOneModel.IsLoaded)
                    Script.Yield();

                Game.Player.ChangeModel(playerOneModel);
                UI.Notify("~r~BRIRIBEX~s~~n~Changed player model to avoid crashing. You can turn this off in the ini.");
            }
            else
            {
                _menuPool.ProcessMenus();

                // Iterating a copy lets dead peds be removed from the list inside the loop.
                foreach (Ped ped in _spawnedPeds.ToArray())
                {
                    // Only dead peds that still have a blip are released; a dead ped without a
                    // blip stays in the list.
                    if (!ped.IsDead || !Blip.Exists(ped.CurrentBlip))
                        continue;

                    ped.CurrentBlip.Remove();

                    ped.MarkAsNoLongerNeeded();

                    _spawnedPeds.Remove(ped);
                }
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Returning while any menu is open means this key only opens the menu, never closes
            // it.
            if (e.KeyCode != _menuKey || _menuPool.IsAnyMenuOpen())
                return;

            _menu.Visible = !_menu.Visible;
        }

        private void OnAborted(object sender, EventArgs eventArgs)
        {
            foreach (Ped ped in _spawnedPeds)
                if (Blip.Exists(ped.CurrentBlip))
                    ped.CurrentBlip.Remove();

            _loadingScaleform?.Dispose();
        }

        private void ReadSettings()
        {
            _menuKey = Settings.GetValue("core", "menu_key", _menuKey);
            _changeModelOnDeath = Settings.GetValue("core", "change_model_on_death", _changeModelOnDeath);
        }

        private void CreateMenuItems()
        {
            _menu.SetBannerType(Sprite.WriteFileFromResources(Assembly.GetExecutingAssembly(), @"BririBex.Resources.banner.png"));

            _menuPool.Add(_menu);

            UIMenuCheckboxItem setAsPlayerCheckbox = new UIMenuCheckboxItem("Set As Player", _setAsPlayer, "If true, the player model will be changed to the selected model.");

            setAsPlayerCheckbox.CheckboxEvent += SetAsPlayerOnCheckboxEvent;
            setAsPlayerCheckbox.SetLeftBadge(UIMenuItem.BadgeStyle.Mask);

            _menu.AddItem(setAsPlayerCheckbox);

            // Without the file, only the checkbox and a disabled placeholder are shown, and
            // RefreshIndex is not called.
            if (!File.Exists(_pedFilePath))
            {
                _menu.AddItem(new UIMenuItem("Peds.txt not found...") { Enabled = false });

                return;
            }

            string[] peds = File.ReadAllLines(_pedFilePath);

            // Every line becomes an item, blank lines included; these are filtered out on
            // activation by the model validity check.
            foreach (string ped in peds)
            {
                UIMenuItem pedItem = new UIMenuItem(ped, $"Select to spawn '{ped}'");

                pedItem.Activated += MenuItemOnActivated;

                _menu.AddItem(pedItem);
            }

            _menuPool.RefreshIndex();
        }

        private void SetAsPlayerOnCheckboxEvent(UIMenuCheckboxItem sender, bool @checked) => _setAsPlayer = @checked;

        private void MenuItemOnActivated(UIMenu sender, UIMenuItem selectedItem)
        {
            // A blank or unknown model never loads.
            if (!new Model(selectedItem.Text).IsValid)
                return;

            bool menuWasVisible = false;

            // All menus are hidden while the model loads, and afterwards only the main menu is
            // reopened.
            if (_menuPool.IsAnyMenuOpen())
            {
                menuWasVisible = true;
                _menuPool.CloseAllMenus();
            }

            CreateLoadScaleform();

            Model pedModel = new Model(selectedItem.Text);
            pedModel.Request();

            while (!pedModel.IsLoaded)
            {
                _loadingScaleform.Render2D();
                Script.Yield();
            }

            _loadingScaleform.Dispose();

            if (menuWasVisible)
                _menu.Visible = true;

            if (_setAsPlayer)
            {
                Game.Player.ChangeModel(pedModel);
                Game.Player.Character.SetDefaultClothes();
            }
            else
            {
                // Picks a random point within 10 units of the player, then drops its height to the
                // ground there.
                Vector3 spawnPosition = Game.Player.Character.Position.Around(10f);
                spawnPosition.Z = World.GetGroundHeight(spawnPosition);

                Ped ped = World.CreatePed(pedModel, spawnPosition);
                Blip pedBlip = ped.AddBlip();
                pedBlip.Color = BlipColor.Blue;
                pedBlip.Name = selectedItem.Text;
                ped.SetDefaultClothes();

                // The model can be released once the ped exists; the ped itself stays tracked in
                // the list.
                pedModel.MarkAsNoLongerNeeded();
                _spawnedPeds.Add(ped);

                UI.Notify("~b~Ped~s~ spawned!");
            }
        }

        private void CreateLoadScaleform()
        {
            // A one-slot instructional prompt that the load loop renders every frame.
            _loadingScaleform = new Scaleform("instructional_buttons");

            _loadingScaleform.CallFunction("CLEAR_ALL");
            _loadingScaleform.CallFunction("TOGGLE_MOUSE_BUTTONS", 0);
            _loadingScaleform.CallFunction("CREATE_CONTAINER");
            _loadingScaleform.CallFunction("SET_DATA_SLOT", 0, "b_50", "Loading model...");

            _loadingScaleform.CallFunction("DRAW_INSTRUCTIONAL_BUTTONS", -1);
        }
    }
}
