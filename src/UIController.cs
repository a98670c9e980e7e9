/*
 * Both public methods call OpenField for a dark 700 by 350 panel that shows the message, then
 * AddButton for each answer. Closing goes through Destroy, which Unity carries out only after the
 * current frame's updates. The panel therefore still exists while the verify callback runs with
 * true or false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The app's dialogs: a message and the buttons that answer it, built in code under this object as
// ProjectGrid builds its cards. Each button closes its dialog.
public class UIController : MonoBehaviour
{
    public void openGenericInfoField(string msg)
    {
        GameObject field = OpenField(msg);
        // A single button, centred at half the width.
        AddButton(field, "OkButton", "OK", 0.5f, () => Destroy(field));
    }

    public void openGenericVerifyField(Action<bool> callback, string msg)
    {
        GameObject field = OpenField(msg);
        // The centres sit at 30% and 70% of 700, at 210 and 490, so the two 200-wide buttons span
        // 110 to 310 and 390 to 590, 80 apart.
        AddButton(field, "YesButton", "Ja", 0.3f, () => { Destroy(field); callback(true); });
        AddButton(field, "NoButton", "Nein", 0.7f, () => { Destroy(field); callback(false); });
    }

    private GameObject OpenField(string msg)
    {
        GameObject field = new GameObject("GenericField", typeof(RectTransform), typeof(Image));
        // worldPositionStays false makes the panel take its local layout under this object instead
        // of keeping a world position.
        field.transform.SetParent(transform, false);
        // The anchors keep their default centre, so the panel is 700 by 350 and centred on this
        // object whatever this object's size.
        field.GetComponent<RectTransform>().sizeDelta = new Vector2(700, 350);
        field.GetComponent<Image>().color = new Color(0, 0, 0, 0.85f);

        GameObject messageObj = new GameObject("Message", typeof(RectTransform), typeof(TextMeshProUGUI));
        messageObj.transform.SetParent(field.transform, false);
        RectTransform messageRT = messageObj.GetComponent<RectTransform>();
        // Anchors from 0.3 to 1 give the message the top 70% of the panel, 700 by 245. The
        // sizeDelta of -40 insets it by 20 on each side, to 660 by 205, which leaves the bottom
        // 105 units free for the buttons.
        messageRT.anchorMin = new Vector2(0, 0.3f);
        messageRT.anchorMax = Vector2.one;
        messageRT.sizeDelta = new Vector2(-40, -40);
        TextMeshProUGUI messageText = messageObj.GetComponent<TextMeshProUGUI>();
        messageText.text = msg;
        messageText.fontSize = 30;
        messageText.alignment = TextAlignmentOptions.Center;
        return field;
    }

    // The button sits on the bottom edge, its centre at anchorX of the width.
    private void AddButton(GameObject field, string name, string label, float anchorX, Action onClick)
    {
        GameObject buttonObj = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        buttonObj.transform.SetParent(field.transform, false);
        RectTransform buttonRT = buttonObj.GetComponent<RectTransform>();
        buttonRT.anchorMin = buttonRT.anchorMax = new Vector2(anchorX, 0);
        // A bottom-centre pivot with anchoredPosition 0,20 puts the 70-high button from 20 to 90
        // above the panel's bottom, below the message's area, which starts at 105.
        buttonRT.pivot = new Vector2(0.5f, 0);
        buttonRT.sizeDelta = new Vector2(200, 70);
        buttonRT.anchoredPosition = new Vector2(0, 20);
        buttonObj.GetComponent<Image>().color = new Color(0.05f, 0.41f, 0.68f, 1f);
        buttonObj.GetComponent<Button>().onClick.AddListener(() => onClick());

        GameObject labelObj = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
        labelObj.transform.SetParent(buttonObj.transform, false);
        RectTransform labelRT = labelObj.GetComponent<RectTransform>();
        // Stretched anchors and a zero sizeDelta make the label cover the whole button.
        labelRT.anchorMin = Vector2.zero;
        labelRT.anchorMax = Vector2.one;
        labelRT.sizeDelta = Vector2.zero;
        TextMeshProUGUI labelText = labelObj.GetComponent<TextMeshProUGUI>();
        labelText.text = label;
        labelText.alignment = TextAlignmentOptions.Center;
    }
}
