/*
 * Maps each InputAction to a stored button code and answers per-frame queries about those actions.
 * A second class taps one instrument's FMOD channel group and turns its audio into a signal
 * vector. For input, keyBinds holds one int per action: codes 0 to 7 are read as mouse buttons and
 * larger values as KeyCode. GetButtonDown, GetButton and GetButtonPressed read Unity's Input
 * through it, and keyboard-bound actions are ignored while chat or a UIInput has focus. Click and
 * key flags are aged by Process, which must run once per frame, and SetBind raises
 * OnBindingChange. For audio, RefreshCustomDSP attaches a DSP whose read callback passes the audio
 * through and stores a normalised summary in musicianSignal.
 */
using UnityEngine;
using System;
using System.Collections.Generic; //Needed for dictionary
using System.Runtime.InteropServices;

public class InputManager : Singleton<InputManager> {

    public delegate void OnBindingChangeCB(InputAction action, int button);
    /// <summary>
    /// Raised by SetBind with the action and its new code, and so also once for each entry that
    /// ResetToSnapshot changes.
    /// </summary>
    public event OnBindingChangeCB OnBindingChange;

    /// <summary>
    /// KeyCode to display name, filled once by InitializeButtonNames; apart from mouse 0 to 2 and
    /// the letters, these are the only codes IsValidButton accepts and GetButtonName can name.
    /// </summary>
    private Dictionary<KeyCode, string> keyNames;
    /// <summary>
    /// Indexed by (int)InputAction; a value below 8 is a mouse button number, anything else a
    /// KeyCode value.
    /// </summary>
    private int[] keyBinds;

    /// <summary>
    /// Set by OnClick when InputHandler reports a mouse click; outside the metaGame scene,
    /// mouse-bound actions only register while it is true.
    /// </summary>
    bool clickedThisFrame = false;
    /// <summary>
    /// Marks that clickedThisFrame has survived one Process call and is to be cleared on the next
    /// one.
    /// </summary>
    bool clearClickState = false;

    /// <summary>
    /// Set when GetButtonDown or GetButton reports an action, and keeps IsAnyKeyPressed false until
    /// Process clears it.
    /// </summary>
    bool keyPressedThisFrame = false;
    bool clearKeyState = false;

    /// <summary>
    /// Returns the keycode associated with an action as an integer
    /// </summary>
    /// <returns>The key bind.</returns>
    /// <param name="action">Action.</param>
    public int GetKeyBind(InputAction action)
    {
      // Indexes keyBinds directly, so an action whose int value lies outside the array throws
      // IndexOutOfRangeException.
      return keyBinds[(int)action];
    }

    public int[] GetKeybindSnapshot()
    {
      // Returns a copy, so later SetBind calls leave the snapshot untouched;
      // DoesSnapshotMatchCurrent and ResetToSnapshot compare against or restore from such a copy.
      int[] snapshot = new int[keyBinds.Length];
      System.Array.Copy(keyBinds, snapshot, keyBinds.Length);
      return snapshot;
    }

    public bool DoesSnapshotMatchCurrent(int[] snapshot)
    {
      // Only the first keyBinds.Length entries are compared, and a snapshot shorter than keyBinds
      // throws IndexOutOfRangeException.
      for (int i = 0; i < keyBinds.Length; i++)
      {
        if (snapshot[i] != keyBinds[i])
          return false;
      }
      return true;
    }

    public void ResetToSnapshot(int[] snapshot)
    {
      for (int i = 0; i < keyBinds.Length; i++)
      {
        // Only entries that differ go through SetBind, so OnBindingChange fires once per changed
        // action and never for unchanged ones.
        if (keyBinds[i] != snapshot[i])
        {
          InputAction inputAction = (InputAction)i;
          SetBind(inputAction, snapshot[i]);
        }
      }

    }

    /// <summary>
    /// The default keybinds
    /// </summary>
    public void SetDefaultKeybinds()
    {

      // Replaces the whole array, so every earlier binding is dropped. Slots are indexed by
      // (int)action, so this relies on the enum values running from 0 without gaps. Any action not
      // assigned below stays 0 and is read as mouse button 0.
      keyBinds = new int[System.Enum.GetNames(typeof(InputAction)).Length];

      //default values
      keyBinds[((int)InputAction.move)] = 0; //LMB
      keyBinds[((int)InputAction.interact)] = 0; //LMB

      keyBinds[((int)InputAction.useTool)] = ((int)KeyCode.Alpha1);
      keyBinds[((int)InputAction.pause)] = ((int)KeyCode.Space);

      keyBinds[((int)InputAction.moveCamLeft)] = ((int)KeyCode.A);
      keyBinds[((int)InputAction.moveCamRight)] = ((int)KeyCode.D);
      keyBinds[((int)InputAction.favoriteItem)] = ((int)KeyCode.W);
      keyBinds[((int)InputAction.chat)] = ((int)KeyCode.S);

      keyBinds[((int)InputAction.toggleCombatPanel)] = ((int)KeyCode.Tab);
      keyBinds[((int)InputAction.minimap)] = ((int)KeyCode.M);

      keyBinds[((int)InputAction.useAbility1)] = ((int)KeyCode.LeftAlt);
      keyBinds[((int)InputAction.useAbility2)] = ((int)KeyCode.Alpha2);
      keyBinds[((int)InputAction.useAbility3)] = ((int)KeyCode.Alpha3);
      keyBinds[((int)InputAction.moveCamUp)] = ((int)KeyCode.Alpha4);
      keyBinds[((int)InputAction.signal)] = ((int)KeyCode.LeftControl);
      // moveCamDown and focusCamera share button 1, just as move and interact share button 0, so
      // one press satisfies both actions of a pair.
      keyBinds[((int)InputAction.moveCamDown)] = 1; //RMB
      keyBinds[((int)InputAction.stopMovement)] = 2; //MMB
      keyBinds[((int)InputAction.equipItem)] = ((int)KeyCode.T);
      keyBinds[((int)InputAction.focusCamera)] = 1; //RMB
      keyBinds[((int)InputAction.viewLoot)] = ((int)KeyCode.P);
      keyBinds[((int)InputAction.playerList)] = ((int)KeyCode.LeftShift);
      keyBinds[((int)InputAction.sprint)] = ((int)KeyCode.Q);

      keyBinds[((int)InputAction.selectCrewMember1)] = ((int)KeyCode.F1);
      keyBinds[((int)InputAction.selectCrewMember2)] = ((int)KeyCode.F2);
      keyBinds[((int)InputAction.selectCrewMember3)] = ((int)KeyCode.F3);
      keyBinds[((int)InputAction.selectCrewMember4)] = ((int)KeyCode.F4);
      keyBinds[((int)InputAction.selectCrewMember5)] = ((int)KeyCode.F5);
      keyBinds[((int)InputAction.selectCrewMember6)] = ((int)KeyCode.F6);
      keyBinds[((int)InputAction.selectCrewMember7)] = ((int)KeyCode.F7);
      keyBinds[((int)InputAction.selectCrewMember8)] = ((int)KeyCode.F8);

      keyBinds[((int)InputAction.selectWholeCrew)] = ((int)KeyCode.Keypad1);
      keyBinds[((int)InputAction.selectFormation1)] = ((int)KeyCode.Keypad2);
      keyBinds[((int)InputAction.selectFormation2)] = ((int)KeyCode.Keypad3);
      keyBinds[((int)InputAction.selectFormation3)] = ((int)KeyCode.Keypad4);
      keyBinds[((int)InputAction.selectFormation4)] = ((int)KeyCode.Keypad5);
      keyBinds[((int)InputAction.selectFormation5)] = ((int)KeyCode.H);

      keyBinds[((int)InputAction.toggleCombatInventory)] = ((int)KeyCode.F);
      keyBinds[((int)InputAction.holdPosition)] = ((int)KeyCode.Backspace);
      keyBinds[((int)InputAction.confirmDialog)] = ((int)KeyCode.I);

      keyBinds[((int)InputAction.useSkillbarSlot4)] = ((int)KeyCode.Alpha5);
      keyBinds[((int)InputAction.useConsumable1)] = ((int)KeyCode.Alpha6);
      keyBinds[((int)InputAction.useConsumable2)] = ((int)KeyCode.Alpha7);
      keyBinds[((int)InputAction.useConsumable3)] = ((int)KeyCode.Alpha8);
      keyBinds[((int)InputAction.stopEverything)] = ((int)KeyCode.G);
    }

    public InputManager()
    {

      // When isInstance is false, the constructor returns before keyNames and keyBinds are built.
      // Otherwise it sets the defaults first and then fills the name table.
      if (!isInstance)
        return;

      keyNames = new Dictionary<KeyCode, string>();

      SetDefaultKeybinds();
      InitializeButtonNames();
    }

    /// <summary>
    /// This should be called once per frame.
    /// It's used to make sure Input.GetButtonDown, etc. don't register clicks from GUI areas
    /// </summary>
    public void Process()
    {
      // A click flag lives through one Process call and is cleared on the next. OnClick sets
      // clickedThisFrame, the next Process sets clearClickState, and the Process after that clears
      // both. A new click in between resets clearClickState and restarts this count.
      if (clearClickState)
      {
        clearClickState = false;
        clickedThisFrame = false;
      }

      if (clickedThisFrame)
        clearClickState = true;


      // The key flag ages the same way across two Process calls.
      if (clearKeyState)
      {
        clearKeyState = false;
        keyPressedThisFrame = false;
      }

      if (keyPressedThisFrame)
        clearKeyState = true;

    }



    public void RegisterClickListener()
    {
      // Needs InputHandler.instance to exist. Without this subscription, clickedThisFrame is never
      // set and mouse-bound actions only respond in the metaGame scene.
      InputHandler.instance.OnMouseClick += OnClick;
    }

    void OnClick()
    {
      clickedThisFrame = true;
      clearClickState = false;
    }


    public string GetButtonName(InputAction action)
    {
      string buttonCode = GetButtonName(GetKeyBind(action));
      return buttonCode;
    }

    public string GetButtonName(int keycode)
    {

      // Mouse buttons 0 to 2 get translated labels. Codes 3 to 7 match no branch and no keyNames
      // entry, so they return an empty string.
      switch (keycode)
      {
        case 0:
          return Language.GetTranslationByOriginal("LMB");
        case 1:
          return Language.GetTranslationByOriginal("RMB");
        case 2:
          return Language.GetTranslationByOriginal("MMB");
      }

      // Unity's letter KeyCodes equal lowercase ASCII codes, so subtracting 32 gives the capital:
      // KeyCode.M is 109, and 109 - 32 = 77, which is 'M'.
      if (keycode >= (int)KeyCode.A && keycode <= (int)KeyCode.Z)
      {
        char letter = (char)(keycode - 32);
        return (new string(letter, 1));
      }

      KeyCode code = (KeyCode)keycode;
      if (keyNames.ContainsKey(code))
      {
        return keyNames[code];
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// The name of the given action. Used for input binding interface
    /// </summary>
    /// <returns>The action name.</returns>
    /// <param name="action">Action.</param>
    public string GetActionName(InputAction action)
    {
      // Every case except the last six goes through Language.GetTranslationByOriginal; those six
      // return fixed English text. An action with no case gets an empty string.
      switch (action)
      {
        case InputAction.move:
          return Language.GetTranslationByOriginal("Move");
        case InputAction.interact:
          return Language.GetTranslationByOriginal("Attack / Interact");
        case InputAction.useTool:
          return Language.GetTranslationByOriginal("Use tool");
        case InputAction.pause:
          return Language.GetTranslationByOriginal("Tactical mode");
        case InputAction.moveCamLeft:
          return Language.GetTranslationByOriginal("Move camera left");
        case InputAction.moveCamRight:
          return Language.GetTranslationByOriginal("Move camera right");
        case InputAction.moveCamUp:
          return Language.GetTranslationByOriginal("Move camera up (ship)");
        case InputAction.moveCamDown:
          return Language.GetTranslationByOriginal("Move camera down (ship)");
        case InputAction.toggleCombatPanel:
          return Language.GetTranslationByOriginal("Next character");
        case InputAction.minimap:
          return Language.GetTranslationByOriginal("View map");
        case InputAction.viewLoot:
          return Language.GetTranslationByOriginal("View dropped loot");
        case InputAction.useAbility1:
          return Language.GetTranslationByOriginal("Use ability 1");
        case InputAction.useAbility2:
          return Language.GetTranslationByOriginal("Use ability 2");
        case InputAction.useAbility3:
          return Language.GetTranslationByOriginal("Use ability 3");
        case InputAction.stopMovement:
          return Language.GetTranslationByOriginal("Stop movement");
        case InputAction.equipItem:
          return Language.GetTranslationByOriginal("Equip item");
        case InputAction.favoriteItem:
          return Language.GetTranslationByOriginal("Set item as favorite");
        case InputAction.chat:
          return Language.GetTranslationByOriginal("Chat (Multiplayer)");
        case InputAction.signal:
          return Language.GetTranslationByOriginal("Signal (Multiplayer)");
        case InputAction.playerList:
          return Language.GetTranslationByOriginal("Player list (Multiplayer)");
        case InputAction.sprint:
          return Language.GetTranslationByOriginal("Group Sprint (out of combat)");
        case InputAction.selectWholeCrew:
          return Language.GetTranslationByOriginal("Select whole crew");
        case InputAction.selectCrewMember1:
          return Language.GetTranslationByOriginal("Select crew member 1");
        case InputAction.selectCrewMember2:
          return Language.GetTranslationByOriginal("Select crew member 2");
        case InputAction.selectCrewMember3:
          return Language.GetTranslationByOriginal("Select crew member 3");
        case InputAction.selectCrewMember4:
          return Language.GetTranslationByOriginal("Select crew member 4");
        case InputAction.selectCrewMember5:
          return Language.GetTranslationByOriginal("Select crew member 5");
        case InputAction.selectCrewMember6:
          return Language.GetTranslationByOriginal("Select crew member 6");
        case InputAction.selectCrewMember7:
          return Language.GetTranslationByOriginal("Select crew member 7");
        case InputAction.selectCrewMember8:
          return Language.GetTranslationByOriginal("Select crew member 8");
        case InputAction.selectFormation1:
          return Language.GetTranslationByOriginal("Select formation 1");
        case InputAction.selectFormation2:
          return Language.GetTranslationByOriginal("Select formation 2");
        case InputAction.selectFormation3:
          return Language.GetTranslationByOriginal("Select formation 3");
        case InputAction.selectFormation4:
          return Language.GetTranslationByOriginal("Select formation 4");
        case InputAction.selectFormation5:
          return Language.GetTranslationByOriginal("Select formation 5");
        case InputAction.holdPosition:
          return Language.GetTranslationByOriginal("Hold Position");
        case InputAction.focusCamera:
          return Language.GetTranslationByOriginal("Focus Camera");
        case InputAction.confirmDialog:
          return Language.GetTranslationByOriginal("Confirm Dialog");
        case InputAction.toggleCombatInventory:
          return ("Open / Close inventory window (combat)");
        case InputAction.useConsumable1:
          return ("Use consumable in slot 1");
        case InputAction.useConsumable2:
          return ("Use consumable in slot 2");
        case InputAction.useConsumable3:
          return ("Use consumable in slot 3");
        case InputAction.stopEverything:
          return ("Stop selected characters from doing anything");
        case InputAction.useSkillbarSlot4:
          return ("Use mission consumable");
      }

      return string.Empty;
    }

    /// <summary>
    /// The short name of the given action. Used for input binding interface
    /// </summary>
    /// <returns>The action name.</returns>
    /// <param name="action">Action.</param>
    public string GetActionShortName(InputAction action)
    {
      // Returns the enum identifier itself, for example "moveCamLeft", not a translated label.
      return action.ToString();
    }

    bool IsActionBoundToMouse(InputAction action)
    {
      // Codes below 8 take the mouse path. KeyCode.Backspace, the lowest keyboard code bound or
      // named in this class, is 8, so those codes take the key path.
      return keyBinds[((int)action)] < 8;
    }

    public bool GetButtonDown(InputAction action)
    {

      bool actionIsMouseBind = IsActionBoundToMouse(action); //Cache this because we use it twice
      // Keyboard-bound actions are ignored while the chat window has focus or a UIInput is
      // selected, so typing does not trigger them; mouse-bound actions still pass.
      if (ChatWindow.instance != null && ChatWindow.instance.HasFocus() && !actionIsMouseBind)
        return false;

      if (UIInput.selection != null && !actionIsMouseBind)
        return false;

      int button = keyBinds[((int)action)];

      // In the metaGame scene a mouse press counts on its own; in other scenes it also needs
      // clickedThisFrame, so a press that InputHandler has not reported as a click is dropped.
      bool metaGame = GameManager.instance != null && GameManager.instance.scene == GameManager.Scene.metaGame;

      // Mouse binds test a press on this frame and keys test KeyDown; a true result from either
      // sets keyPressedThisFrame below.
      bool result = (actionIsMouseBind) ? Input.GetMouseButtonDown(button) && (metaGame || clickedThisFrame) : Input.GetKeyDown((KeyCode)button);

      if (result) //We use this to debounce Input, because Input doesn't check if clicks are in blocked GUI areas
      {
        // Keeps IsAnyKeyPressed false until the second Process call after this point.
        keyPressedThisFrame = true;
        return true;
      }

      return false;

    }

    public bool GetButton(InputAction action)
    {

      bool actionIsMouseBind = IsActionBoundToMouse(action);
      if (ChatWindow.instance != null && ChatWindow.instance.HasFocus() && !actionIsMouseBind)
        return false;

      if (UIInput.selection != null && !actionIsMouseBind)
        return false;

      int button = keyBinds[((int)action)];

      bool metaGame = GameManager.instance != null && GameManager.instance.scene == GameManager.Scene.metaGame;

      // Same gating as GetButtonDown, but it tests the release through GetMouseButtonUp or
      // GetKeyUp rather than the press.
      bool result = (actionIsMouseBind) ? Input.GetMouseButtonUp(button) && (metaGame || clickedThisFrame) : Input.GetKeyUp((KeyCode)button);

      if (result) //We use this to debounce Input, because Input doesn't check if clicks are in blocked GUI areas
      {
        keyPressedThisFrame = true;
        return true;
      }


      return false;
    }

    public bool GetButtonPressed(InputAction action)
    {

      bool actionIsMouseBind = IsActionBoundToMouse(action);
      if (ChatWindow.instance != null && ChatWindow.instance.HasFocus() && !actionIsMouseBind)
        return false;

      if (UIInput.selection != null && !actionIsMouseBind)
        return false;

      int button = keyBinds[((int)action)];

      // Reports the held state on every frame. Unlike the two methods above, it neither needs
      // clickedThisFrame nor sets keyPressedThisFrame.
      bool result = (actionIsMouseBind) ? Input.GetMouseButton(button) : Input.GetKey((KeyCode)button);

      return result;
    }

    public bool IsAnyKeyPressed()
    {
      if (ChatWindow.instance != null && ChatWindow.instance.HasFocus())
        return false;

      if (UIInput.selection != null)
        return false;

      // True while any key or button is held, unless a bound action was reported within the
      // current flag window; chat focus or a selected UIInput also make it false.
      bool result = (!keyPressedThisFrame && Input.anyKey); //Doesn't use clickedThisFrame, because both are only true on the frames just after a key is pressed...
      return result;
    }

    public void SetBind(InputAction action, int buttonCode)
    {
      // Reads the last value listed in InputAction; an action above it returns without storing
      // anything or raising the event.
      if ((int)System.Enum.GetValues(typeof(InputAction)).GetValue(System.Enum.GetValues(typeof(InputAction)).Length - 1) < (int)action)
        return;

      keyBinds[((int)action)] = buttonCode;

      if (OnBindingChange != null)
        OnBindingChange(action, buttonCode);
    }

    public bool IsValidButton(int buttonCode)
    {
      // Accepts the same set that GetButtonName can name: mouse 0 to 2, letters A to Z and keys in
      // keyNames. Mouse codes 3 to 7 are rejected.
      if ((int)(buttonCode) == 0 || (int)(buttonCode) == 1 || (int)(buttonCode) == 2)
        return true;
      if (buttonCode >= (int)KeyCode.A && buttonCode <= (int)KeyCode.Z)
        return true;

      if (keyNames.ContainsKey((KeyCode)buttonCode))
        return true;

      return false;
    }

    public bool IsAnyInputBoxActive()
    {
      // Uses the same two focus checks that the button queries apply before ignoring keyboard
      // binds.
      if (ChatWindow.instance != null && ChatWindow.instance.HasFocus())
        return true;

      if (UIInput.selection != null)
        return true;

      return false;
    }

    //Init dictionary with all names of Keycode values
    private void InitializeButtonNames()
    {
      // Dictionary.Add throws on a repeated key, so each KeyCode may appear only once. The
      // translated names are fetched once here at construction, so the table keeps whatever
      // Language returned at that time.
      keyNames.Add(KeyCode.Backspace, Language.GetTranslationByOriginal("Backspace"));
      keyNames.Add(KeyCode.Tab, Language.GetTranslationByOriginal("Tab"));

      keyNames.Add(KeyCode.Return, Language.GetTranslationByOriginal("Enter"));
      keyNames.Add(KeyCode.Pause, Language.GetTranslationByOriginal("Pause"));

      keyNames.Add(KeyCode.Escape, Language.GetTranslationByOriginal("Esc"));
      keyNames.Add(KeyCode.Space, Language.GetTranslationByOriginal("Space"));
      // Punctuation, digits and F-keys use literal labels without translation.
      keyNames.Add(KeyCode.Exclaim, "!");
      keyNames.Add(KeyCode.DoubleQuote, "\"");
      keyNames.Add(KeyCode.Hash, "#");
      keyNames.Add(KeyCode.Dollar, "$");
      keyNames.Add(KeyCode.Ampersand, "&");
      keyNames.Add(KeyCode.Quote, "'");
      keyNames.Add(KeyCode.LeftParen, "(");
      keyNames.Add(KeyCode.RightParen, ")");
      keyNames.Add(KeyCode.Asterisk, "*");
      keyNames.Add(KeyCode.Plus, "+");
      keyNames.Add(KeyCode.Comma, ",");
      keyNames.Add(KeyCode.Minus, "-");
      keyNames.Add(KeyCode.Period, ".");
      keyNames.Add(KeyCode.Slash, "/");
      keyNames.Add(KeyCode.Alpha0, "0");
      keyNames.Add(KeyCode.Alpha1, "1");
      keyNames.Add(KeyCode.Alpha2, "2");
      keyNames.Add(KeyCode.Alpha3, "3");
      keyNames.Add(KeyCode.Alpha4, "4");
      keyNames.Add(KeyCode.Alpha5, "5");
      keyNames.Add(KeyCode.Alpha6, "6");
      keyNames.Add(KeyCode.Alpha7, "7");
      keyNames.Add(KeyCode.Alpha8, "8");
      keyNames.Add(KeyCode.Alpha9, "9");
      keyNames.Add(KeyCode.Colon, ":");
      keyNames.Add(KeyCode.Semicolon, ";");
      keyNames.Add(KeyCode.Less, "<");
      keyNames.Add(KeyCode.Equals, "=");
      keyNames.Add(KeyCode.Greater, ">");
      keyNames.Add(KeyCode.Question, "?");
      keyNames.Add(KeyCode.At, "@");
      keyNames.Add(KeyCode.LeftBracket, "{");
      keyNames.Add(KeyCode.Backslash, "\\");
      keyNames.Add(KeyCode.RightBracket, "}");
      keyNames.Add(KeyCode.Caret, "|");
      keyNames.Add(KeyCode.Underscore, "_");
      keyNames.Add(KeyCode.BackQuote, "´");
      keyNames.Add(KeyCode.Delete, Language.GetTranslationByOriginal("Delete"));
      keyNames.Add(KeyCode.Keypad0, Language.GetTranslationByOriginal("Kp 0"));
      keyNames.Add(KeyCode.Keypad1, Language.GetTranslationByOriginal("Kp 1"));
      keyNames.Add(KeyCode.Keypad2, Language.GetTranslationByOriginal("Kp 2"));
      keyNames.Add(KeyCode.Keypad3, Language.GetTranslationByOriginal("Kp 3"));
      keyNames.Add(KeyCode.Keypad4, Language.GetTranslationByOriginal("Kp 4"));
      keyNames.Add(KeyCode.Keypad5, Language.GetTranslationByOriginal("Kp 5"));
      keyNames.Add(KeyCode.Keypad6, Language.GetTranslationByOriginal("Kp 6"));
      keyNames.Add(KeyCode.Keypad7, Language.GetTranslationByOriginal("Kp 7"));
      keyNames.Add(KeyCode.Keypad8, Language.GetTranslationByOriginal("Kp 8"));
      keyNames.Add(KeyCode.Keypad9, Language.GetTranslationByOriginal("Kp 9"));
      keyNames.Add(KeyCode.KeypadPeriod, Language.GetTranslationByOriginal("Kp ."));
      keyNames.Add(KeyCode.KeypadDivide, Language.GetTranslationByOriginal("Kp /"));
      keyNames.Add(KeyCode.KeypadMultiply, Language.GetTranslationByOriginal("Kp *"));
      keyNames.Add(KeyCode.KeypadMinus, Language.GetTranslationByOriginal("Kp -"));
      keyNames.Add(KeyCode.KeypadPlus, Language.GetTranslationByOriginal("Kp +"));
      keyNames.Add(KeyCode.KeypadEnter, Language.GetTranslationByOriginal("Kp Enter"));
      keyNames.Add(KeyCode.KeypadEquals, Language.GetTranslationByOriginal("Kp ="));
      keyNames.Add(KeyCode.UpArrow, Language.GetTranslationByOriginal("Up Arrow"));
      keyNames.Add(KeyCode.DownArrow, Language.GetTranslationByOriginal("Down Arrow"));
      keyNames.Add(KeyCode.RightArrow, Language.GetTranslationByOriginal("Right Arrow"));
      keyNames.Add(KeyCode.LeftArrow, Language.GetTranslationByOriginal("Left Arrow"));
      keyNames.Add(KeyCode.Insert, Language.GetTranslationByOriginal("Insert"));
      keyNames.Add(KeyCode.Home, Language.GetTranslationByOriginal("Home"));
      keyNames.Add(KeyCode.End, Language.GetTranslationByOriginal("End"));
      keyNames.Add(KeyCode.PageUp, Language.GetTranslationByOriginal("Page Up"));
      keyNames.Add(KeyCode.PageDown, Language.GetTranslationByOriginal("Page Down"));
      keyNames.Add(KeyCode.F1, "F1");
      keyNames.Add(KeyCode.F2, "F2");
      keyNames.Add(KeyCode.F3, "F3");
      keyNames.Add(KeyCode.F4, "F4");
      keyNames.Add(KeyCode.F5, "F5");
      keyNames.Add(KeyCode.F6, "F6");
      keyNames.Add(KeyCode.F7, "F7");
      keyNames.Add(KeyCode.F8, "F8");
      keyNames.Add(KeyCode.F9, "F9");
      keyNames.Add(KeyCode.F10, "F10");
      keyNames.Add(KeyCode.F11, "F11");
      keyNames.Add(KeyCode.F12, "F12");
      keyNames.Add(KeyCode.F13, "F13");
      keyNames.Add(KeyCode.F14, "F14");
      keyNames.Add(KeyCode.F15, "F15");
      keyNames.Add(KeyCode.Numlock, Language.GetTranslationByOriginal("Num Lock"));
      keyNames.Add(KeyCode.CapsLock, Language.GetTranslationByOriginal("Caps Lock"));
      keyNames.Add(KeyCode.ScrollLock, Language.GetTranslationByOriginal("Scroll Lock"));
      keyNames.Add(KeyCode.RightShift, Language.GetTranslationByOriginal("Right Shift"));
      keyNames.Add(KeyCode.LeftShift, Language.GetTranslationByOriginal("Left Shift"));
      keyNames.Add(KeyCode.RightControl, Language.GetTranslationByOriginal("Right Control"));
      keyNames.Add(KeyCode.LeftControl, Language.GetTranslationByOriginal("Left Control"));
      keyNames.Add(KeyCode.RightAlt, Language.GetTranslationByOriginal("Right Alt"));
      keyNames.Add(KeyCode.LeftAlt, Language.GetTranslationByOriginal("Left Alt"));
      keyNames.Add(KeyCode.RightCommand, Language.GetTranslationByOriginal("Right Command"));
      keyNames.Add(KeyCode.LeftCommand, Language.GetTranslationByOriginal("Left Command"));
      keyNames.Add(KeyCode.LeftWindows, Language.GetTranslationByOriginal("Left Windows"));
      keyNames.Add(KeyCode.RightWindows, Language.GetTranslationByOriginal("Right Windows"));
      keyNames.Add(KeyCode.AltGr, Language.GetTranslationByOriginal("AltGr"));
      keyNames.Add(KeyCode.Help, Language.GetTranslationByOriginal("Help"));
      keyNames.Add(KeyCode.Print, Language.GetTranslationByOriginal("Print Screen"));
      keyNames.Add(KeyCode.Break, Language.GetTranslationByOriginal("Break"));

    }


  }


/// <summary>
/// Attaches one DSP to one FMOD channel group for one Musician and exposes the latest audio summary
/// as musicianSignal.
/// </summary>
public class InstumentSyncHandler
{

  /// <summary>
  /// Static counter shared by all handlers; each created DSP takes the next value in its name, so
  /// names run 0, 1, 2 and onward across every handler.
  /// </summary>
  private static int dspID = 0;
  private FMOD.DSP customDSP;
  /// <summary>
  /// The callback delegates assigned in RefreshCustomDSP are stored in this field, so they stay
  /// referenced from this handler.
  /// </summary>
  private FMOD.DSP_DESCRIPTION dspDesc;
  private FMOD.ChannelGroup instrumentChannelGroup;
  private Musician parentMusician;
  /// <summary>
  /// Written by SignalReadCallback each time FMOD runs the DSP, and read through musicianSignal.
  /// </summary>
  private Vector3 instrumentSignal;
  public Vector3 musicianSignal { get { return instrumentSignal; } }

  /// <summary>
  /// Starts true. MuteInstrument reads musicianDead through AudioHandler.instance.instruments at
  /// this musician's index.
  /// </summary>
  public bool musicianDead = true;

  private float instrumentSignalBaseScale = 3.0f;

  public InstumentSyncHandler(Musician parent)
  {
    parentMusician = parent;

    // The singer gets scale 3; every other musician, drums included through default, gets 1.
    switch (parent)
    {
      case Musician.singer:
        instrumentSignalBaseScale = 3.0f;
        break;
      case Musician.trumpet:
        instrumentSignalBaseScale = 1;
        break;
      case Musician.guitar:
      case Musician.bass:
        instrumentSignalBaseScale = 1;
        break;
      case Musician.keys:
        instrumentSignalBaseScale = 1;
        break;
      default:
        instrumentSignalBaseScale = 1;
        break;
    }
  }

  Vector2 InstrumentSignalFunction(float total, float total2)
  {
    // For the singer with scale 3, total 0.5 and total2 0.2: x = 0.8*3 + 6*0.2*3 = 6.0, and y =
    // 0.1*3 + 0.5*3 + max(0, 3*0.8*0.5*3) = 5.4. Guitar and bass give x = 180*total*scale, so
    // total 0.5 gives 90; keys use 280 in place of 180.
    switch (parentMusician)
    {
      case Musician.singer:
        return new Vector3(0.8f * instrumentSignalBaseScale + 6 * total2 * instrumentSignalBaseScale, 0.1f * instrumentSignalBaseScale + total * instrumentSignalBaseScale + Mathf.Max(0, 3 * (1 - total2) * total * instrumentSignalBaseScale), 1);
      case Musician.trumpet:
        return new Vector3(1f * instrumentSignalBaseScale + 6 * total2 * instrumentSignalBaseScale, 1 * instrumentSignalBaseScale + total * instrumentSignalBaseScale + Mathf.Max(0, 3 * (1 - total2) * total * instrumentSignalBaseScale), 1);
      case Musician.guitar:
      case Musician.bass:
        return new Vector3(180 * total * instrumentSignalBaseScale, 0, 1);
      case Musician.keys:
        return new Vector3(280 * total * instrumentSignalBaseScale, 0, 1);
      default:
        return new Vector3(1, 1, 1);
    }
  }

  FMOD.RESULT SignalReadCallback(ref FMOD.DSP_STATE dsp_state, IntPtr inbuffer, IntPtr outbuffer, uint length, int inchannels, ref int outchannels)
  {
    //inbuffer to array, inbuffer is a pointer to an array of float samples that are coming in the channel tied to this DSP
    float[] inputBufferToArray = new float[length];
    // Copies length floats from the start of inbuffer for analysis; the pass-through below copies
    // length times inchannels floats.
    Marshal.Copy(inbuffer, inputBufferToArray, 0, (int)length);
    // The whole interleaved input passes on to the output unchanged, so the instrument stays heard.
    float[] passThroughBuffer = new float[length * inchannels];
    Marshal.Copy(inbuffer, passThroughBuffer, 0, passThroughBuffer.Length);
    Marshal.Copy(passThroughBuffer, 0, outbuffer, passThroughBuffer.Length);

    //Remap input for normalisation, this is necessary as there may be multiple copies of the same instruments in the song
    //leading to unpredictable wave distortions
    float max = Utils.RemapValue(Mathf.Max(inputBufferToArray), -1, 1, 0, 1);
    float min = Utils.RemapValue(Mathf.Min(inputBufferToArray), -1, 1, 0, 1);

    //Sums all and normailses the input buffer
    if (parentMusician != Musician.drums)
    {
      float total = 0;
      float total2 = 0;
      int counter = 0;
      //Calculate total output signal
      for (int i = 0; i < inputBufferToArray.Length; i++)
      {

        // Each sample is mapped with Utils.RemapValue using the ranges -1..1 and 0..1, then
        // shifted by min and divided by max, which were mapped the same way.
        total += ((Utils.RemapValue(inputBufferToArray[i], -1, 1, 0, 1) - min) / max);

        // Integer arithmetic: with length 1024, index 130 gives 2866500/1024 = 2799 and is left
        // out, while 131 gives 2820, so indices 131 to 1023 feed total2.
        if (((i * 22050) / length) > 2800)
        {
          total2 += ((Utils.RemapValue(inputBufferToArray[i], -1, 1, 0, 1) - min) / max);
          counter += 1;
        }
      }
      // total is averaged over every sample, total2 only over the samples past the threshold.
      total /= (float)length;
      total2 /= (float)counter;

      //We use our fitness function to calculate the signal from the intruments (Normalised values normally 0 to 1);
      instrumentSignal = InstrumentSignalFunction(total, total2);


    }
    else
    {

      float total = 0;
      float total2 = 0;
      float total3 = 0;
      int counter = 0;
      int counter2 = 0;
      int counter3 = 0;

      for (int i = 0; i < inputBufferToArray.Length; i++)
      {
        // Bands use the scaled index. With length 1024, indices 0 and 1 fall below 30, indices 2
        // to 23 below 500, and 117 upward above 2500; values from 500 to 2500 go to no band.
        float currentFreq = i * 22050 / length;
        if (currentFreq < 30.0f)
        {
          total += ((Utils.RemapValue(inputBufferToArray[i], -1, 1, 0, 1) - min) / max);
          counter += 1;
        }
        else if (currentFreq >= 30.0f && currentFreq < 500)
        {
          total2 += ((Utils.RemapValue(inputBufferToArray[i], -1, 1, 0, 1) - min) / max);
          counter2 += 1;
        }
        else if (currentFreq > 2500.0f)
        {
          total3 += ((Utils.RemapValue(inputBufferToArray[i], -1, 1, 0, 1) - min) / max);
          counter3 += 1;
        }
      }

      // Each band is averaged over its own sample count; with length 1024 the counts are 2, 22 and
      // 907.
      total /= (float)counter;
      total2 /= (float)counter2;
      total3 /= (float)counter3;

      // x is the low band average, y the middle band times 10 and z the high band times 10.3.
      instrumentSignal = new Vector3(total, total2 * 10, total3 * 10.3f);
    }



    return FMOD.RESULT.OK;
  }


  FMOD.RESULT ReleaseCallback(ref FMOD.DSP_STATE dsp_state)
  {
    return FMOD.RESULT.OK;
  }

  FMOD.RESULT ResetCallback(ref FMOD.DSP_STATE dsp_state)
  {
    return FMOD.RESULT.OK;
  }

  FMOD.RESULT ShouldIProcessCallback(ref FMOD.DSP_STATE dsp_state, bool inputsidle, uint length, FMOD.CHANNELMASK inmask, int inchannels, FMOD.SPEAKERMODE speakermode)
  {

    // When FMOD reports idle inputs, ERR_DSP_DONTPROCESS makes it skip the read callback, so
    // musicianSignal keeps its last value.
    if (inputsidle)
        return FMOD.RESULT.ERR_DSP_DONTPROCESS;
    return FMOD.RESULT.OK;
  }


  public void MuteInstrument()
  {
    if(instrumentChannelGroup != null)
    {
      // Does nothing until RefreshCustomDSP has set a group. It only ever mutes; nothing in this
      // class unmutes the group.
      if (AudioHandler.instance.instruments[((int)parentMusician)].musicianDead)
      instrumentChannelGroup.setMute(true);
    }
  }

  public void RefreshCustomDSP(MusicPiece music, FMOD.ChannelGroup parentCG)
  {
    // Kept so the old DSP can be removed from the group it was attached to, even after
    // instrumentChannelGroup is reassigned below.
    FMOD.ChannelGroup previousChannelGroup = instrumentChannelGroup;

    //If it's this instrument, we feed it the DSP, rather than a downstream one as the actual music
    //gets its DSP removed by FMOD before this can read it, at least on OSX
    if (music == MusicPiece.banter)
    {
      // In banter only the singer is hooked, directly onto parentCG; other musicians return with
      // their group and DSP unchanged.
      if(parentMusician == Musician.singer)
      {
        instrumentChannelGroup = parentCG;
      }
      else
      {
        return;
      }
    }
    else
    {
      // Other pieces pick a child group of parentCG at the index given by
      // GetGroupChannelForMusician.
      parentCG.getGroup(GetGroupChannelForMusician(music, parentMusician), out instrumentChannelGroup);
    }


    if (instrumentChannelGroup != null)
    {
      // The previous DSP is removed from the group it was added to and released first, so repeated
      // refreshes do not stack several readers on one group.
      if (customDSP != null)
      {
        previousChannelGroup.removeDSP(customDSP);
        customDSP.release();
        customDSP = null;
      }

      //Create DSPs for reading the signals generated for each instrument
      dspDesc.name = ("Custom Signal Read " + (dspID++)).ToCharArray();
      dspDesc.version = 0x00010000;
      dspDesc.numinputbuffers = 1;
      dspDesc.numoutputbuffers = 1;
      dspDesc.read = SignalReadCallback;
      dspDesc.release = ReleaseCallback;
      dspDesc.reset = ResetCallback;
      dspDesc.shouldiprocess = ShouldIProcessCallback;

      FMOD.System sysPointer;
      // The DSP is created on the low-level system behind the FMOD Studio system and inserted at
      // the FADER position of the chosen group.
      FMOD_StudioSystem.instance.System.getLowLevelSystem(out sysPointer);

      sysPointer.createDSP(ref dspDesc, out customDSP);
      instrumentChannelGroup.addDSP(FMOD.CHANNELCONTROL_DSP_INDEX.FADER, customDSP);
    }
  }


  /// <summary>
  /// Maps a piece and a musician to a child-group index; the singer and any unlisted musician fall
  /// to the default. For example, cantineSong3 with keys gives 5, and every other piece, banter
  /// included, uses the last table, where drums give 2.
  /// </summary>
  public static int GetGroupChannelForMusician(MusicPiece song, Musician musician)
  {

    if (song == MusicPiece.cantineSong2)
    {
      switch (musician)
      {
        case Musician.trumpet:
          return 3;
        case Musician.guitar:
          return 6;
        case Musician.keys:
          return 0;
        case Musician.bass:
          return 4;
        case Musician.drums:
          return 5;
        case Musician.singer:
        default:
          return 1;
      }
    }
    else if (song == MusicPiece.cantineSong3)
    {
      switch (musician)
      {
        case Musician.trumpet:
          return 2;
        case Musician.guitar:
          return 3;
        case Musician.keys:
          return 5;
        case Musician.bass:
          return 4;
        case Musician.drums:
          return 1;
        case Musician.singer:
        default:
          return 0;
      }

    }
    else
    {
      switch (musician)
      {
        case Musician.trumpet:
          return 6;
        case Musician.guitar:
          return 3;
        case Musician.keys:
          return 1;
        case Musician.bass:
          return 4;
        case Musician.drums:
          return 2;
        case Musician.singer:
        default:
          return 0;
      }
    }
  }
}
