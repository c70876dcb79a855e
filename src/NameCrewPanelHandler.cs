/*
 * Checks the crew name typed into the input. A non-empty name with no existing save is stored, and
 * control passes to the questions panel. An empty name or a name already used as a save shows a
 * translated error and gives focus back to the input. Back plays a click and returns to the main
 * panel.
 */
using UnityEngine;

public class NameCrewPanelHandler : MonoSingleton<NameCrewPanelHandler>
{
    #region Public Fields
    public GameObject mainPanelGO;
    public GameObject questionsPanelGO;
    public GameObject errorLabel;

    public UIInput input;
    #endregion

    #region UIInput Events
    public void OnSubmit()
    {
        string name = input.value;
        // Only the exact empty string counts as empty; a duplicate goes to the second branch and
        // an empty name to the last.
        if (name != string.Empty && !Singleton<SaveManager>.instance.SaveExists(name))
        {
            MonoSingletonMultiScene<StartGameDialogData>.instance.SetCrewName(name);
            NGUITools.SetActive(questionsPanelGO, true);
            NGUITools.SetActive(gameObject, false);
        }
        else if (name != string.Empty && Singleton<SaveManager>.instance.SaveExists(name))
        {
            NGUITools.SetActive(errorLabel, true);
            errorLabel.GetComponent<UILabel>().text = Language.GetTranslationByOriginal("A crew with that name already exists!");
            // Focus is restored so the player can correct the name without clicking the field.
            input.isSelected = true;
        }
        else
        {
            NGUITools.SetActive(errorLabel, true);
            errorLabel.GetComponent<UILabel>().text = Language.GetTranslationByOriginal("That's not a proper name!");
            input.isSelected = true;
        }
    }
    #endregion

    #region Button Events
    public void OnClickBack()
    {
        AudioHandler.instance.MainMenuPlayClickSound();

        NGUITools.SetActive(mainPanelGO, true);
        NGUITools.SetActive(gameObject, false);
    }
    #endregion

    #region MonoBehaviour Functions
    private void Start()
    {
        // The input is focused as soon as the panel starts, so typing works at once.
        input.isSelected = true;
    }

    #endregion

    #region Member Functions
    public void Refocus()
    {
        input.isSelected = true;
    }
    #endregion
}
