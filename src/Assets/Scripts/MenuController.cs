/*
 * Drives a text menu drawn into a TextMeshPro panel. Menu definitions and option labels live in
 * two dictionaries, and ShowMenu, ShowDialog and ShowStatus turn one of them into rich text
 * through RenderText and BuildMenu. OnSelectNext, OnSelectPrevious, OnConfirm and OnCancel move or
 * end the selection and report it through the delegates given to the constructor. Showing the
 * panel hides the measurement interface through InterfaceController, and closing it shows the
 * interface again. currentMenuId and selectedIndex say which menu input applies to, while
 * lastMenuItem holds the last stored menu or dialog so RefreshText can redraw it and ShowMenu can
 * tell whether a menu is already on screen.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    class MenuController
    {
        // prettier labels for menu items
        Dictionary<MenuOption, string> menuOptionLabels = new Dictionary<MenuOption, string>
        {
            {MenuOption.MenuMain, "Main menu >" },
            {MenuOption.MenuStart, "Start measurement" },
            {MenuOption.MenuHelp, "Help >" },
            {MenuOption.MenuBackground, "Set background brightness >" },
            {MenuOption.MenuGround, "Set floor grid visibility >" },
            {MenuOption.MenuSubmit, "Submit entry >" },
            {MenuOption.ActionOpenLog, "Open log file" },
            {MenuOption.ActionResetSession, "Reset current session" },
            {MenuOption.ActionResetAllSettings, "Reset all settings" },
            {MenuOption.ActionOpenWebpage, "Open app webpage" },
            {MenuOption.ActionExitApplication, "Exit application" },
            {MenuOption.ActionConfirm, "OK" },
            {MenuOption.ActionCancel, "Cancel" },
            {MenuOption.ActionDismiss, "Dismiss" },
            {MenuOption.Background75, "Brighter" },
            {MenuOption.Background50, "Normal" },
            {MenuOption.Background25, "Darker" },
            {MenuOption.Background12, "Pitch black" },
            {MenuOption.GroundOn, "Visible" },
            {MenuOption.GroundOff, "Hidden" },
            {MenuOption.SubmitOnline, "Submit online and write to log" },
            {MenuOption.SubmitOffline, "Only write to log" },
        };

        // helper class for storing entries for each menu
        class MenuItem
        {
            public string title = "";
            public string preText = "";
            public MenuOption[] options = new MenuOption[0];
            /// <summary>
            /// RenderText reads the Length of postText, title and preText, so none of them may be
            /// null; the constructor defaults give empty strings.
            /// </summary>
            public string postText;
            public int selectedIndex = 0;
            public MenuId menuId;

            /// <summary>
            /// A call without options leaves options null rather than the empty array of its
            /// initializer. The Status, Dialog and None entries are built that way, so code reading
            /// the options of those entries has to allow for null.
            /// </summary>
            public MenuItem(string title = "", string preText = "", MenuOption[] options = null, string postText = "", int selectedIndex = 0, MenuId menuId = MenuId.None)
            {
                this.title = title;
                this.preText = preText;
                this.options = options;
                this.postText = postText;
                this.selectedIndex = selectedIndex;
                this.menuId = menuId;
            }
        }

        /// <summary>
        /// ResultDelegate receives the confirmed menu and option from OnConfirm, UpdateDelegate the
        /// newly highlighted option after each selection move, and CancelDelegate the menu left
        /// with OnCancel.
        /// </summary>
        public delegate void ResultDelegate(MenuId id, MenuOption option, int index);
        public delegate void UpdateDelegate(MenuId id, MenuOption option, int index);
        public delegate void CancelDelegate(MenuId id);

        /// <summary>
        /// These instances are shared: RenderMenuText writes selectedIndex and menuId into them, so
        /// a menu's last highlight stays stored on its entry. Every option listed here must be a
        /// key of menuOptionLabels, since BuildMenu looks each one up.
        /// </summary>
        Dictionary<MenuId, MenuItem> menuItems = new Dictionary<MenuId, MenuItem>
        {
            {MenuId.MainMenu, new MenuItem(
                "Main menu",
                "",
                new []{ MenuOption.MenuStart, MenuOption.MenuHelp, MenuOption.MenuBackground, MenuOption.MenuGround, MenuOption.MenuSubmit, MenuOption.ActionOpenLog, MenuOption.ActionResetSession, MenuOption.ActionResetAllSettings, MenuOption.ActionOpenWebpage, MenuOption.ActionExitApplication },
                "Move the selection up and down with the arrows, confirm selection with space/enter, cancel with escape."
                )
            },
            {MenuId.Help, new MenuItem(
                "Help",
                "<b>Procedure</b>\n<b>1</b>. Always keep your gaze locked on the center dot.\n<b>2</b>. Move the flashing indicator with [<b>UP</b>/<b>DOWN</b>] until you cannot detect it.\n<b>3</b>. Save the value with [<b>SPACE</b>/<b>ENTER</b>], repeat the process for all available points.\n<b>4</b>. When all points have been saved you will be prompted with options to submit/save your entry, if submitted the result will open on your desktop.\n\n<b>Other keys</b>\n<b>A</b>. To undo the last point press [<b>DELETE</b>/<b>BACKSPACE</b>].\n<b>B</b>. Hold [<b>SHIFT</b>] with [<b>UP/DOWN</b>] for larger steps.\n<b>C</b>. Press [<b>ESCAPE</b>] to access the main menu or dismiss any text. From the main menu you can change access all settings and additional functions.",
                new []{ MenuOption.MenuStart, MenuOption.MenuMain, MenuOption.ActionDismiss }
                )
            },
            {MenuId.Background, new MenuItem(
                "Background brightness",
                "If you find the background color to be too bright or too dark, you can choose between a range of brightness levels here.",
                new [] { MenuOption.Background75, MenuOption.Background50, MenuOption.Background25, MenuOption.Background12 }
                )
            },
            {MenuId.Ground, new MenuItem(
                "Floor grid",
                "If you find the floor grid distracting you can disable it here. It exists as a comfort feature, but it's not for everyone.",
                new [] { MenuOption.GroundOn, MenuOption.GroundOff }
                )
            },
            {MenuId.Submit, new MenuItem(
                "Submit entry",
                "You can choose to submit your entry to the server, this will render a nice output and contribute to general statistics.\n\nThere is also the option to only write the entry to a local log file, see the website for help on using that data.",
                new [] { MenuOption.SubmitOnline, MenuOption.SubmitOffline, MenuOption.ActionDismiss },
                "If you cancel and want to submit again, simply rewrite the last value to trigger this dialog."
                )
            },
            {MenuId.Status, new MenuItem() },
            {MenuId.Dialog, new MenuItem() },
            {MenuId.None, new MenuItem() },
        };

        MotionController motionController;
        InterfaceController interfaceController;

        GameObject helpObject;
        TextMeshProUGUI helpText;

        ResultDelegate resultDelegate;
        UpdateDelegate updateDelegate;
        CancelDelegate cancelDelegate;

        /// <summary>
        /// None means no menu takes input; ShowDialog sets Dialog, and ShowStatus leaves this
        /// unchanged.
        /// </summary>
        MenuId currentMenuId = MenuId.None;
        /// <summary>
        /// Index into the current menu's options, kept between 0 and count - 1 by the select
        /// handlers.
        /// </summary>
        int selectedIndex = 0;
        /// <summary>
        /// The last item rendered with storeAsLast. Null means no menu or dialog is stored;
        /// ShowMenu uses that to re-place the panel, and RefreshText uses it to hide the panel.
        /// </summary>
        MenuItem lastMenuItem = null;

        /// <summary>
        /// Menus whose id and lastMenuItem OnCancel keeps, instead of resetting to None.
        /// </summary>
        public List<MenuId> SubMenus
        {
            get;
        } = new List<MenuId> { MenuId.Help, MenuId.Background, MenuId.Ground, MenuId.Submit };

        // dismiss any text entries after selection
        // Options after which the caller does not return to the main menu; the list is only
        // exposed here.
        public List<MenuOption> NoReturnToMainMenu
        {
            get;
        } = new List<MenuOption> { MenuOption.MenuStart, MenuOption.MenuHelp, MenuOption.SubmitOnline, MenuOption.SubmitOffline };

        /// <summary>
        /// Starts with the panel hidden and the interface shown, so helpObject and
        /// interfaceController must already be non-null here.
        /// </summary>
        public MenuController(MotionController motionController, InterfaceController interfaceController, GameObject helpObject, TextMeshProUGUI helpText, ResultDelegate resultDelegate, UpdateDelegate updateDelegate, CancelDelegate cancelDelegate)
        {
            this.motionController = motionController;
            this.interfaceController = interfaceController;
            this.helpObject = helpObject;
            this.helpText = helpText;
            this.resultDelegate = resultDelegate;
            this.updateDelegate = updateDelegate;
            this.cancelDelegate = cancelDelegate;

            ToggleMenu(false);
        }

        public void OnSelectNext()
        {
            // set max
            var count = menuItems[currentMenuId].options?.Length ?? 0;
            // Menus with null or empty options, such as None, Status and Dialog, ignore selection
            // moves.
            if (count == 0)
            {
                return;
            }

            // The Min below wraps past the end. With 4 options, index 3 becomes 4 and 4 % 4 = 0.
            // For a non-negative index the modulo result is always the smaller one, so Min returns
            // it.
            selectedIndex++;
            Debug.Log(string.Format("Select next: {0} ({1}", currentMenuId, selectedIndex));

            // clamp at max
            selectedIndex = Mathf.Min(selectedIndex % count, selectedIndex + count);

            // Re-renders so the highlight moves, then tells the caller which option is now
            // highlighted.
            RenderMenuText(currentMenuId, selectedIndex);

            if (currentMenuId != MenuId.None)
            {
                var option = menuItems[currentMenuId].options[selectedIndex];
                updateDelegate?.Invoke(currentMenuId, option, selectedIndex);
            }
        }

        public void OnSelectPrevious()
        {
            // set max
            var count = menuItems[currentMenuId].options?.Length ?? 0;
            if (count == 0)
            {
                return;
            }

            // Steps back with wrap-around: from index 0 with 4 options, -1 becomes 3.
            selectedIndex--;
            Debug.Log(string.Format("Select previous: {0} ({1})", currentMenuId, selectedIndex));

            // clamp at max
            if (selectedIndex < 0)
            {
                selectedIndex += count;
            }

            RenderMenuText(currentMenuId, selectedIndex);

            if (currentMenuId != MenuId.None)
            {
                var option = menuItems[currentMenuId].options[selectedIndex];
                updateDelegate?.Invoke(currentMenuId, option, selectedIndex);
            }
        }

        public void OnCancel()
        {
            // Hides the panel before the callback, so a callback that opens another menu ends with
            // that menu visible.
            ToggleMenu(false);
            interfaceController.ToggleInterface(true);
            // Cached before the callback, which may change currentMenuId.
            MenuId cacheState = currentMenuId;

            if (currentMenuId != MenuId.None)
            {
                cancelDelegate?.Invoke(currentMenuId);
            }

            // Leaving a submenu keeps its id and lastMenuItem. Leaving any other menu clears them,
            // even if the callback opened a new menu.
            if (!SubMenus.Contains(cacheState))
            {
                currentMenuId = MenuId.None;
                lastMenuItem = null;
            }
        }

        public void OnConfirm()
        {
            // Hiding first lets a menu opened by resultDelegate stay visible, because rendering it
            // shows the panel again.
            ToggleMenu(false);
            interfaceController.ToggleInterface(true);
            MenuId cacheState = currentMenuId;

            if (currentMenuId != MenuId.None)
            {
                // The Dialog entry in menuItems has no options, so a dialog's only answer is
                // ActionConfirm; other menus report the highlighted option.
                var option = currentMenuId == MenuId.Dialog
                    ? MenuOption.ActionConfirm
                    : menuItems[currentMenuId].options[selectedIndex];

                resultDelegate?.Invoke(currentMenuId, option, selectedIndex);
            }

            // A callback that reopens the same menu leaves the id equal to cacheState, so that
            // menu is cleared here as well.
            if (currentMenuId == cacheState)
            {
                // clear current menu as long as nothing else has opened it during callback
                currentMenuId = MenuId.None;
                lastMenuItem = null;
            }
        }

        /// <summary>
        /// Hides the panel by scaling it to zero, and always sets the interface to the opposite
        /// state.
        /// </summary>
        private void ToggleMenu(bool visible)
        {
            Debug.Log(string.Format("Toggling menu: {0}", visible));
            helpObject.transform.localScale = (visible ? Vector3.one : Vector3.zero);
            interfaceController.ToggleInterface(!visible);
        }

        public void ShowMenu(MenuId menuId, int selectedIndex = 0)
        {
            Debug.Log(string.Format("Show menu: {0}", menuId));

            // Only the first menu of a sequence asks MotionController to move the panel in front
            // of the head; moving between menus keeps the panel in place.
            if (lastMenuItem == null)
            {
                motionController.UpdateHelpPose();
            }

            currentMenuId = menuId;
            // Reads options.Length, so menuId needs a non-null option list. The stored index is
            // capped at the last option, so 5 on the two-option Ground menu becomes 1.
            // RenderMenuText receives the uncapped value and caps it the same way.
            this.selectedIndex = Mathf.Min(selectedIndex, menuItems[menuId].options.Length - 1);
            RenderMenuText(menuId, selectedIndex);
        }

        public void ShowDialog(string title, string message)
        {
            Debug.Log("Show dialog: " + title);
            interfaceController.ToggleInterface(false);
            // Unlike ShowMenu, a dialog always re-places the panel.
            motionController.UpdateHelpPose();

            // always use dialog id
            currentMenuId = MenuId.Dialog;
            // RenderDialogText stores the dialog as lastMenuItem, so RefreshText redraws it.
            RenderDialogText(title, message);
        }

        /// <summary>
        /// A status is drawn without being stored. currentMenuId, selectedIndex and lastMenuItem
        /// stay as they were, so confirm, cancel and RefreshText still act on the previous menu.
        /// </summary>
        public void ShowStatus(string title, string message)
        {
            Debug.Log("Show status: " + title);

            // note that we don't use a menu id for statuses, we won't return to any menu
            var item = new MenuItem(title, message, new MenuOption[0], "", 0, MenuId.Status);
            RenderText(item, false);
        }

        /// <summary>
        /// Refreshes current text, usually because of language change.
        /// </summary>
        public void RefreshText()
        {
            // don't re-render objects if no menu is visible
            if (lastMenuItem == null)
            {
                // This also hides a status that was drawn while no menu was stored.
                ToggleMenu(false);
                return;
            }

            // The item is already stored, so it is not stored again.
            RenderText(lastMenuItem, false);
        }

        private void RenderMenuText(MenuId menuId, int selectedIndex)
        {
            // assemble a menu object
            var item = menuItems[menuId];

            // 0 - 1 = -1, should be options clamped to -1:
            if (item.options.Length <= selectedIndex)
            {
                selectedIndex = item.options.Length - 1;
            }

            // Writes into the shared menuItems entry, so the index and id persist on it between
            // showings.
            item.selectedIndex = selectedIndex;
            item.menuId = menuId;
            RenderText(item, true);
        }

        private void RenderDialogText(string title, string message)
        {
            // A one-option item whose only line, OK, is highlighted at index 0.
            var item = new MenuItem(
                title,
                message,
                new[] { MenuOption.ActionConfirm },
                "",
                0,
                MenuId.Dialog
            );

            RenderText(item, true);
        }

        /// <summary>
        /// Builds rich text in the order title, preText, options, postText, with blank lines
        /// between them and empty parts left out. The title is upper-cased, bold and drawn at 150%
        /// size.
        /// </summary>
        private void RenderText(MenuItem item, bool storeAsLast)
        {
            if (storeAsLast)
            {
                lastMenuItem = item;
            }

            StringBuilder menuText = new StringBuilder();

            if (item.title.Length > 0)
            {
                // title
                menuText.Append("<size=150%><b>");
                menuText.Append(item.title.ToUpper());
                menuText.Append("</b></size>\n\n");
            }

            // pre text
            if (item.preText.Length > 0)
            {
                menuText.Append(item.preText);
                menuText.Append("\n\n");
            }

            // menu items
            if (item.options != null && item.options.Length > 0)
            {
                menuText.Append(BuildMenu(item.options, item.selectedIndex));
                menuText.Append("\n\n");
            }

            // post text
            if (item.postText.Length > 0)
            {
                menuText.Append(item.postText);
            }

            // Showing the panel through ToggleMenu also hides the interface.
            helpText.SetText(menuText.ToString());
            ToggleMenu(true);
        }

        /// <summary>
        /// Returns one bold line per option, each prefixed with a dash, joined by newlines.
        /// </summary>
        private string BuildMenu(MenuOption[] options, int selectedIndex)
        {
            var output = new List<string>();

            // font and color stuff
            var color = helpText.color.r;

            // highlight colors
            var highlight = new Color(1f * color, 0.843137255f * color, 0, 1);
            // The highlight scales red 1 and green 0.843 by the text's red channel, so a text red
            // of 0.5 gives about (0.5, 0.42, 0). The mark behind the line uses the same color at
            // alpha 0.25.
            var colorHex = ColorUtility.ToHtmlStringRGBA(highlight);
            highlight.a = 0.25f;
            var colorHexMark = ColorUtility.ToHtmlStringRGBA(highlight);

            for (var i = 0; i < options.Length; i++)
            {
                var option = options[i];

                // The Dictionary indexer throws KeyNotFoundException for an option without a
                // label, such as the QuickStart or Directions values.
                var line = menuOptionLabels[option];

                if (selectedIndex == i)
                {
                    // Only the selected line gets the mark and color tags; a selectedIndex of -1
                    // or one past the list highlights nothing.
                    output.Add("<b>- <mark=#" + colorHexMark + "><color=#" + colorHex + ">" + line + "</color></mark></b>");
                }
                else
                {
                    output.Add("<b>- " + line + "</b>");
                }
            }

            return string.Join("\n", output);
        }

        /// <summary>
        /// Debug dump of the menu state; lastMenuItem is listed only when one is stored.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();

            text.AppendLine("MENU CONTROLLER");
            text.AppendLine(string.Format("currentmenuid: {0}", currentMenuId));
            text.AppendLine(string.Format("selectedindex: {0}", selectedIndex));

            if (lastMenuItem != null)
            {
                text.AppendLine(string.Format("lastmenuitem: {0} - {1}", lastMenuItem.menuId, lastMenuItem.title));
            }

            return text.ToString();
        }
    }
}
