/*
 * Shows a number from 0 to 99 on two digit sprites. SetValue skips repeats, and values of 100 or
 * more leave the display unchanged.
 */
using UnityEngine;

public class PlatformDisplay : MonoBehaviour
{
    public SpriteRenderer left;
    public SpriteRenderer right;
    public Sprite[] digits;

    private int value;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetValue(int n)
    {
        if (n == value || digits.Length == 0)
            return;

        value = n;
        // 42 splits into 4 and 2, and 7 into 0 and 7; because value starts at 0, a first
        // SetValue(0) changes nothing.
        int leftVal = n / 10;
        int rightVal = n - (leftVal * 10);

        if (leftVal < 10 && rightVal < 10)
        {
            left.sprite = digits[leftVal];
            right.sprite = digits[rightVal];
        }
    }
}
