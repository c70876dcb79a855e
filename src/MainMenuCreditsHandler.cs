/*
 * Builds the credits list at start from an XML text asset loaded out of Resources, adding one
 * prefab under the scroll view for each Header, Name, Link or Image element. A running y position
 * starts at 270 and drops by each entry's height, so entries stack downward in document order. The
 * back button plays a click sound, shows the main panel and hides this one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class MainMenuCreditsHandler : MonoBehaviour {
	
	public static MainMenuCreditsHandler instance;
	
	public GameObject mainPanelGO;
	
	public GameObject ScrollViewObject;
	
	public GameObject CreditsHeaderPrefab;
	public GameObject CreditsNamePrefab;
	public GameObject CreditsLinkPrefab;
    public GameObject CreditsImagePrefab;
	
	private static string xmlFileName = "Credits.xml";
	
	
	/// <summary>
	/// When set, parsing neither creates the settings manager nor resets the scroll view position.
	/// </summary>
	public bool EndCreditsBypass;
	public float HeaderLabelHeight = 36.0f;
	public float NameLabelHeight = 22.0f;

    public List<Sprite> Images = new List<Sprite>();
	
	void Start()
	{
		instance = this;
		
		ParseCreditsLabelsFromXML();
	}
	
	private void ParseCreditsLabelsFromXML()
	{
        float buttonPosY = 270;
		XmlDocument xmlDoc = new XmlDocument();
		// A null resolver keeps the document from fetching external DTDs or entities while it
		// parses.
		xmlDoc.XmlResolver = null;
		
		if (!EndCreditsBypass) {
			SettingsManager.CreateInstance();
		}
		
		//load it as an xml text asset for WebGL
		string pathXml = System.IO.Path.Combine("Data/", xmlFileName);
		
		bool previousIsAName = false;
		
		// Resources.Load takes a path without extension, so everything from the first dot is cut:
		// Data/Credits.xml becomes Data/Credits.
		TextAsset xmlTextAsset = Resources.Load<TextAsset>(pathXml.Split('.')[0]);
		xmlDoc.LoadXml(xmlTextAsset.text);
		
		XmlElement root = xmlDoc.DocumentElement;
		
		if (root != null)
		{
			foreach(XmlElement node in root.ChildNodes)
			{
				if (node.Name == "Header")
				{
					// A header after a name or link gets an extra gap: with heights 36 and 22, a
					// Name at 270 puts the next Header at 270 - 22 - 36 = 212.
					if (previousIsAName)
					{
						buttonPosY -= HeaderLabelHeight;
						
						previousIsAName = false;
					}
					
					GameObject label = NGUITools.AddChild(ScrollViewObject, CreditsHeaderPrefab);
					label.transform.localPosition = new Vector3(0.0f, buttonPosY, 0.0f);
					label.GetComponent<UILabel>().text = node.InnerText;

					buttonPosY -= HeaderLabelHeight;
				}
				
				//name
				if (node.Name == "Name")
				{
					GameObject nameLabel = NGUITools.AddChild(ScrollViewObject, CreditsNamePrefab);
					nameLabel.transform.localPosition = new Vector3(0.0f, buttonPosY, 0.0f);
					nameLabel.GetComponent<UILabel>().text = node.InnerText;
					
					buttonPosY -= NameLabelHeight;
					
					previousIsAName = true;
				}
				
				//link
				if (node.Name == "Link")
				{
					GameObject linkLabel = NGUITools.AddChild(ScrollViewObject, CreditsLinkPrefab);
					linkLabel.transform.localPosition = new Vector3(0.0f, buttonPosY, 0.0f);
					linkLabel.GetComponent<UILabel>().text = node.InnerText;
					
					linkLabel.GetComponent<CreditsLink>().URL = node.GetAttribute("url");
					
					buttonPosY -= NameLabelHeight;
					
					previousIsAName = true;
				}

                if (node.Name == "Image")
                {
                    // Used when the element has no name attribute.
                    string imageName = "QD_Logo";
                    if (node.HasAttribute("name"))
                    {
                        imageName = node.GetAttribute("name");
                    }
                    
                    GameObject imageContainerGO = NGUITools.AddChild(ScrollViewObject, CreditsImagePrefab);
                    imageContainerGO.transform.localPosition = new Vector3(0.0f, buttonPosY, 0.0f);

                    UI2DSprite imageSprite = imageContainerGO.GetComponent<UI2DSprite>();

                    //look for the image
                    foreach (Sprite image in Images)
                    {
                        if (image.name == imageName)
                        {
                            imageSprite.sprite2D = image;
                        }
                    }

                    // Shown at half the texture's pixel height: a 200-pixel-tall texture gives
                    // height 100 and moves the next entry down 120.
                    imageSprite.height = (int)(imageSprite.sprite2D.texture.height / 2.0f);

                    buttonPosY -= imageSprite.height + 20;
                }
			}
		}
		
		if (!EndCreditsBypass) {
			// Resetting after all entries are added lets the scroll view start at the top of the
			// full list.
			ScrollViewObject.GetComponent<UIScrollView>().ResetPosition();
		}
	}

	
	private void Update()
	{
		
	}
	
	public void Show()
	{

	}

     /// <summary>
     /// Switches back by activating the main panel and deactivating this credits panel.
     /// </summary>
     public void OnClickBack()
    {
        AudioHandler.instance.MainMenuPlayClickSound();

        NGUITools.SetActive(mainPanelGO, true);
        NGUITools.SetActive(gameObject, false);

    }

}
