/*
 * Loads a news page and a patch notes file in a coroutine started from Start. From the news page
 * it fills up to three child cells named 0, 1 and 2 with title, date and link text cut out of the
 * HTML between fixed markers. The patch notes text is split into pages that RenderNotes shows one
 * at a time. Prev and Next move the page index, and the hover handlers swap the news cells for the
 * notes panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UINews : MonoBehaviour
{
	public string url = "http://steamcommunity.com/app/YOUR_APP_ID/allnews/";

	public string url2 = "http://patchnotes.example/game/version.txt";

	public TweenAlpha fetchingnews;

	public UISprite patchnotesobject;

	public TweenScale patchbuttonscale;

	public GameObject next;

	public GameObject previous;

	public List<string> notes = new List<string>();

	public int notes_index;

	private void Start()
	{
		this.patchnotesobject.alpha = 0f;
		base.StartCoroutine(this.GetSite());
	}

	private IEnumerator GetSite()
	{
		this.fetchingnews.gameObject.SetActive(false);
		// The 10 second timeout counts from here, before the 1 second wait, so the download itself
		// gets about 9 seconds.
		float startTime = Time.time;
		yield return new WaitForSeconds(1f);
		WWW www;
		try
		{
			www = new WWW(this.url);
		}
		catch
		{
			Debug.Log("Probably no internet or other error, exit coroutine");
			yield break;
		}
		while (!www.isDone)
		{
			if (Time.time > startTime + 10f)
			{
				Debug.Log("Fetching news feed timed out");
				yield break;
			}
			yield return null;
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log(www.error);
			yield break;
		}
		this.fetchingnews.enabled = false;
		this.fetchingnews.@from = this.fetchingnews.value;
		this.fetchingnews.to = 0f;
		this.fetchingnews.style = UITweener.Style.Once;
		this.fetchingnews.PlayForward();
		yield return new WaitForSeconds(0.4f);
		string[] firstpass = www.text.Split(new string[]
		{
			"page1\">"
		}, StringSplitOptions.RemoveEmptyEntries);
		// Without the "page1" marker no news items are shown, but the patch notes still load.
		if (firstpass.Length < 2)
		{
			firstpass = new string[] { string.Empty, string.Empty };
		}
		// Index 1 is the text after the first page1 marker.
		string[] secondpass = firstpass[1].Split(new string[]
		{
			"apphub_CardContentNewsTitle\">"
		}, StringSplitOptions.RemoveEmptyEntries);
		int i = 0;
		while (i < secondpass.Length)
		{
			// Piece 0 is the text before the first title marker, so piece i+1 feeds child i, for
			// at most three items. A title runs up to its first closing div.
			if (i < 3 && i + 1 < secondpass.Length)
			{
				string[] titleParts = secondpass[i + 1].Split(new string[]
				{
					"</div>"
				}, StringSplitOptions.RemoveEmptyEntries);
				base.transform.FindChild(i.ToString()).GetComponent<TweenScale>().PlayForward();
				base.transform.FindChild(i.ToString()).GetComponent<UILabel>().alpha = 1f;
				base.transform.FindChild(i.ToString()).GetComponent<UILabel>().text = titleParts[0];
			}
			i++;
		}
		secondpass = firstpass[1].Split(new string[]
		{
			"apphub_CardContentNewsDate\">"
		}, StringSplitOptions.RemoveEmptyEntries);
		int j = 0;
		while (j < secondpass.Length)
		{
			if (j < 3 && j + 1 < secondpass.Length)
			{
				string[] dateBlockParts = secondpass[j + 1].Split(new string[]
				{
					"</div>"
				}, StringSplitOptions.RemoveEmptyEntries);
				// Only the part of the date before its first comma is shown.
				string[] dateParts = dateBlockParts[0].Split(new string[]
				{
					","
				}, StringSplitOptions.RemoveEmptyEntries);
				base.transform.FindChild(j.ToString()).transform.FindChild("DATE").GetComponent<UILabel>().text = dateParts[0];
			}
			j++;
		}
		secondpass = firstpass[1].Split(new string[]
		{
			"data-modal-content-url=\""
		}, StringSplitOptions.RemoveEmptyEntries);
		int k = 0;
		while (k < secondpass.Length)
		{
			if (k < 3 && k + 1 < secondpass.Length)
			{
				// The link is the text between the content-url attribute and the next data-modal
				// attribute.
				string[] urlParts = secondpass[k + 1].Split(new string[]
				{
					"\" data-modal"
				}, StringSplitOptions.RemoveEmptyEntries);
				base.transform.FindChild(k.ToString()).GetComponent<CreditsLink>().URL = urlParts[0];
			}
			k++;
		}
		yield return new WaitForSeconds(1f);
		www = new WWW(this.url2);
		yield return www;
		string data2_main = www.text;
		string[] spl = data2_main.Split(new string[]
		{
			"@end"
		}, StringSplitOptions.RemoveEmptyEntries);
		int l = 0;
		while (l < spl.Length)
		{
			// Section markers become coloured headings, and each asterisk starts a new coloured
			// bullet line.
			string data = spl[l].Replace("\n", string.Empty).Trim();
			data = data.Replace("\r\n\r\n", "\r\n").Trim();
			data = data.Replace("@Balance", "\n\n[00ff00]Balance[-]\n");
			data = data.Replace("@Features", "\n\n[00ff00]Features[-]\n");
			data = data.Replace("@Fixes", "\n\n[00ff00]Fixes[-]\n");
			data = data.Replace("@Misc", "\n\n[00ff00]Misc[-]\n");
			data = data.Replace("@Content", "\n\n[00ff00]Content[-]\n");
			data = data.Replace("*", "[-]\n[0099ff]*[-]");
			this.notes.Add(data);
			l++;
		}
		if (this.notes.Count > 0)
		{
			this.notes_index = 0;
			this.RenderNotes();
		}
		yield break;
	}

	public void RenderNotes()
	{
		// At index 0 the next control hides, and on the last page the previous control hides,
		// because Next lowers the index and Prev raises it.
		if (this.notes_index == 0)
		{
			this.next.SetActive(false);
		}
		else
		{
			this.next.SetActive(true);
		}
		if (this.notes_index + 1 == this.notes.Count)
		{
			this.previous.SetActive(false);
		}
		else
		{
			this.previous.SetActive(true);
		}
		base.transform.FindChild("patchnotes").FindChild("scroll").GetComponent<UIScrollView>().ResetPosition();
		base.transform.FindChild("patchnotes").FindChild("scroll").FindChild("notes").GetComponent<UILabel>().text = this.notes[this.notes_index];
	}

	public void hoveroverpatch()
	{
		base.transform.FindChild("0").gameObject.transform.localScale = Vector3.zero;
		base.transform.FindChild("1").gameObject.transform.localScale = Vector3.zero;
		base.transform.FindChild("2").gameObject.transform.localScale = Vector3.zero;
		base.transform.FindChild("patch").GetComponent<UILabel>().alpha = 0.01f;
		// Opening the panel while it is hidden starts again at the first page. The three news
		// cells are collapsed to zero scale while it is open and restored on leave.
		if (this.patchnotesobject.alpha == 0f && this.notes.Count > 0)
		{
			this.notes_index = 0;
			this.RenderNotes();
		}
		this.patchnotesobject.alpha = 0.78f;
	}

	public void leavepathchover()
	{
		base.transform.FindChild("0").gameObject.transform.localScale = Vector3.one;
		base.transform.FindChild("1").gameObject.transform.localScale = Vector3.one;
		base.transform.FindChild("2").gameObject.transform.localScale = Vector3.one;
		base.transform.FindChild("patch").GetComponent<UILabel>().alpha = 1f;
		this.patchnotesobject.alpha = 0f;
	}

	public void Prev()
	{
		Debug.Log(string.Concat(new object[]
		{
			this.notes_index,
			" ",
			this.notes.Count
		}));
		// The index goes up only for touch ID -1, the left mouse button in NGUI, as in Next.
		if (this.notes_index + 1 < this.notes.Count && UICamera.currentTouchID == -1)
		{
			this.notes_index++;
			this.RenderNotes();
		}
	}

	public void Next()
	{
		// Moves toward page 0, only for touch ID -1 and never below 0.
		if (this.notes_index > 0 && UICamera.currentTouchID == -1)
		{
			this.notes_index--;
			this.RenderNotes();
		}
	}
}
