/*
 * Draws on-screen debug text with Unity's immediate-mode GUI: one error line at the top left, one
 * info line near the bottom left, and any number of short-lived floating labels tied to an entity
 * or a world point. Callers queue floating labels with AddMessage. Update then ages, fades and
 * positions each label and drops the expired ones, while OnGUI only draws what Update last
 * computed. The info and error lines are cleared inside OnGUI once their fade time passes. OnGUI
 * draws nothing while CombatUI reports screenshot mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugDisplay : MonoSingleton<DebugDisplay>
{
    public UnityEngine.Font infoFont;
    // Created with the object, so AddMessage works before the first frame too.
    private List<DebugLabel> labels = new List<DebugLabel>();

    private string errorMessage;
    private Color errorColor;
    private float errorFadeTime;

    private string infoMessage;
    private Color infoColor;
    /// <summary>
    /// Absolute Time.time after which OnGUI clears infoMessage, as set by AddInfoMessage; zero
    /// means no timeout.
    /// </summary>
    private float infoFadeTime;

    // Update is called once per frame
    void Update()
    {
        if (labels.Count == 0)
        {
            return;
        }
        foreach (DebugLabel label in labels)
        {
            label.Process();
        }
        // Removal runs after Process has aged every label. A label with showForSeconds 2 is drawn
        // while its age runs from 0 to just under 2, and it is dropped on the frame its age
        // reaches 2.
        labels.RemoveAll(x => x.timeAlive >= x.showForSeconds);
    }

    void OnGUI()
    {
        // The instance is null-checked first, so the display still draws in scenes without a
        // CombatUI.
        if(MonoSingleton<CombatUI>.instance != null && MonoSingleton<CombatUI>.instance.screenshotMode)
        {
            return;
        }
        if (errorMessage != null)
        {
            GUIStyle style = new GUIStyle();
            style.fontSize = 14;
            style.fontStyle = FontStyle.Bold;
            style.normal.textColor = errorColor;

            GUI.Label(new Rect(10, 10, 500, 20), errorMessage, style);
            // The timeout is checked after drawing, so the message still shows on the frame it
            // expires and is gone on the next OnGUI call.
            if (errorFadeTime != 0 && Time.time > errorFadeTime)
            {
                errorMessage = null;
            }
        }
        if (infoMessage != null)
        {
            GUIStyle style = new GUIStyle();
            style.fontSize = 20;
            style.fontStyle = FontStyle.Bold;
            style.font = infoFont;
            style.normal.textColor = infoColor;

            // Measured from the bottom edge, 160 pixels up, so the line stays near the bottom when
            // the window height changes.
            GUI.Label(new Rect(120, Screen.height - 160, 500, 40), infoMessage, style);
            if (infoFadeTime != 0 && Time.time > infoFadeTime)
            {
                infoMessage = null;
            }
        }

        if (labels.Count == 0)
        {
            return;
        }

        // One style is shared by all labels and only its colour changes per label; the alpha
        // written by Process is what makes each label fade.
        GUIStyle style2 = new GUIStyle();
        style2.fontSize = 14;
        style2.fontStyle = FontStyle.Bold;
        foreach (DebugLabel label in labels)
        {
            style2.normal.textColor = label.textColor;
            GUI.Label(label.posOnScreen, label.text, style2);
        }
    }

    /// <summary>
    /// Lifetime is in seconds. The label follows the entity until it dies, then stays at the last
    /// position read while the entity was alive.
    /// </summary>
    public void AddMessage(string message, Entity entity, Color color, float timeAlive = 2.0f)
    {
        DebugLabel l = new DebugLabel(message, entity, color, timeAlive);
        labels.Add(l);
    }
    public void AddMessage(string message, Vector3 position, Color color, float timeAlive = 2.0f)
    {
        DebugLabel l = new DebugLabel(message, position, color, timeAlive);
        labels.Add(l);
    }

    public void AddErrorMessage(string message, Color color, float timeAlive = 0, bool overrideOld = false)
    {
    }

    public void AddInfoMessage(string message, Color color, float timeAlive = 0, bool overrideOld = false)
    {
        // A null message always gets through, which clears the line. A non-null message is ignored
        // while another is showing, unless overrideOld is set.
        if (infoMessage != null && message != null && !overrideOld)
        {
            return;
        }

        infoMessage = message;
        infoColor = color;
        // For example, timeAlive 3 at Time.time 10 sets the fade time to 13, while 0 keeps the
        // line until it is replaced or cleared.
        infoFadeTime = timeAlive != 0 ? Time.time + timeAlive : 0;
    }

    /// <summary>
    /// Per-label state owned by DebugDisplay: the constructors set an initial screen rect, and
    /// Process moves and fades it each frame.
    /// </summary>
    private class DebugLabel
    {
        public string text;
        public Color textColor;
        public Rect posOnScreen;
        public Entity entity;
        public Vector3 position;
        public float showForSeconds;
        public float timeAlive;

        public Vector3 lastValidEntityPosition;

        public DebugLabel(string message, Entity ent, Color col, float showTime)
        {
            text = message;
            textColor = col;
            posOnScreen = new Rect(0, 0, 100, 20);
            entity = ent;
            // do initial position calculation
            if (Camera.main != null)
            {
                // If the entity is already dead here, lastValidEntityPosition keeps its default
                // zero vector.
                if (!ent.dead)
                {
                    lastValidEntityPosition = ent.transform.position;
                }
                Vector3 screenPos = Camera.main.WorldToScreenPoint(lastValidEntityPosition);
                posOnScreen.x = screenPos.x;
                posOnScreen.y = screenPos.y - 30;
            }
            showForSeconds = showTime;
            timeAlive = 0;
        }

        public DebugLabel(string message, Vector3 pos, Color col, float showTime)
        {
            text = message;
            textColor = col;
            posOnScreen = new Rect(0, 0, 100, 20);
            entity = null;
            position = pos;
            // do initial position calculation
            if (Camera.main != null)
            {
                lastValidEntityPosition = position;
                Vector3 screenPos = Camera.main.WorldToScreenPoint(lastValidEntityPosition);
                posOnScreen.x = screenPos.x;
                posOnScreen.y = screenPos.y - 30;
            }
            showForSeconds = showTime;
            timeAlive = 0;
        }

        public void Process()
        {
            // Simple processing - fade color as time alive passes
            //     also calculate position to make sure it's rendering correctly when camera's moving
            float percentLifeTimeElapsed = timeAlive / showForSeconds;
            // Alpha falls linearly from 1 to 0 over showForSeconds; a 2-second label at timeAlive
            // 1 has alpha 0.5.
            textColor.a = 1f - percentLifeTimeElapsed;

            // Projects a fixed world point and forces its viewport y to the middle, so
            // cameraPosition.y is half the camera's pixel height; it is added to the label's y
            // below.
            Vector3 viewportPoint = Camera.main.WorldToViewportPoint(new Vector3(0, 0, -11.01f));
            viewportPoint.y = 0.5f; //should always be centered, otherwise we get weird bob
            Vector3 cameraPosition = Camera.main.ViewportToScreenPoint(viewportPoint);

            if (Camera.main != null)
            {
                // Once the entity dies, the label stays at the entity's last valid position.
                lastValidEntityPosition = (entity == null ? position : (!entity.dead ? entity.transform.position : lastValidEntityPosition));
                Vector3 screenPos = Camera.main.WorldToScreenPoint(lastValidEntityPosition);
                posOnScreen.x = screenPos.x;
                // On top of the 30-pixel offset, the label drifts by up to a fifth of the screen
                // height over its life: on a 1000-pixel screen at half life it moves 0.5 * 200 =
                // 100 pixels.
                posOnScreen.y = screenPos.y - 30 - (percentLifeTimeElapsed * (Screen.height / 5f)) + cameraPosition.y;
            }
            timeAlive += Time.deltaTime;
        }
    }
}
