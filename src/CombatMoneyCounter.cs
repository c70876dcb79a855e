/*
 * Shows an animated money counter: each AddMoney replays a tween and restarts a count that moves
 * the label from the value shown so far toward the running total.
 */
using UnityEngine;

public class CombatMoneyCounter : MonoBehaviour
{
	public UILabel label;
	public UIPlayTween tweenPlayer;
	public TweenAlpha alphaTweener;

	float countStartTime = 0;

	int lastMoneyAdd = 0;
	int moneyToBeAdded = 0;

	float counterDuration = 2.5f;

	private static CombatMoneyCounter myInstance;

	public static CombatMoneyCounter instance
	{
		get { return myInstance; }
	}

	void Awake()
	{
		myInstance = this;
	}

	public void AddMoney(int money)
	{
		tweenPlayer.Play(true);
		// The count reaches the total after half the duration (1.25 s), because Mathf.Lerp clamps
		// t at 1; starting from 0 toward 100, after 0.625 s t is 0.5 and the label shows 50, and
		// that 50 becomes the new start.
		lastMoneyAdd = Mathf.Max(1, (int)Mathf.Lerp(lastMoneyAdd, moneyToBeAdded, (Time.time - countStartTime) / (counterDuration / 2f)));
		countStartTime = Time.time;
		moneyToBeAdded += money;
	}

	public void ResetCounter()
	{
		// Clears only the target total; lastMoneyAdd keeps the last starting value.
		moneyToBeAdded = 0;
	}

	void Start()
	{
		alphaTweener.duration = counterDuration;
	}

	void Update()
	{
		if (Time.time - countStartTime < counterDuration)
		{
			// The label keeps refreshing for the full 2.5 s and shows at least $1.
			label.text = "$" + Mathf.Max(1, (int)Mathf.Lerp(lastMoneyAdd, moneyToBeAdded, (Time.time - countStartTime) / (counterDuration / 2f))).ToString();
		}
	}
}
