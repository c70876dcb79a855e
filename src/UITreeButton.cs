/*
 * Forwards presses on this button to ScienceLabScreen.OnMouseClickIncreaseButton.
 */
using UnityEngine;

public class UITreeButton : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    void OnHover(bool hover)
    {
    }

    void OnPress(bool pressed)
    {
        ScienceLabScreen.instance.OnMouseClickIncreaseButton(GetComponent<UIButton>(), pressed);
    }
}
