/*
 * Loads ship templates. First each layout texture is parsed into a tile map node, plus one default
 * layout. Then the XML template data is read, and each valid template is tied to the node at its
 * layoutIndex. Templates are looked up by index, falling back to the default ship. A description
 * without a string key gets one, which is written back into the XML file.
 */
using System.Xml;
using UnityEngine;
using System.Collections.Generic;

public class ShipLayoutManager : DataHandler<ShipLayoutManager>
{
	public Texture[] shipLayoutTextures;
	public Texture defaultLayoutTexture;

	TileMapNode[] shipLayouts;
	TileMapNode defaultLayout;
	Dictionary<string, ShipTemplateData> shipTemplates;
	List<ShipTemplateData> shipTemplateList;
	ShipTemplateData[] ships;

	ShipTemplateData defaultShip;
	bool hasLoadedLayouts;

	public override void LoadFiles() {
		LoadLayouts();
		// ParseXml reads shipLayouts and defaultLayout, so the layouts are parsed before the base
		// loading.
		base.LoadFiles();

		if (defaultShip == null) { Debug.LogError("Default ship is missing!"); }
	}

	private void LoadLayouts() {
		// This guard keeps the layouts from being parsed again on later loads.
		if(hasLoadedLayouts) { return; }

		shipTemplates = new Dictionary<string, ShipTemplateData>();
		shipTemplateList = new List<ShipTemplateData>();
		
		shipLayouts = new TileMapNode[shipLayoutTextures.Length];
		ships = new ShipTemplateData[shipLayoutTextures.Length];
		ParseShipLayouts();
		hasLoadedLayouts = true;
	}

	private void ParseShipLayouts() {
		if (shipLayoutTextures.Length == 0) { 
			Debug.LogError("No ship layouts have been defined! Very tragic!");
			return; 
		}
		
		MapNodeLoader.instance.SetPixelSizeInWorldUnits(1.0f);

		for(int i = 0; i < shipLayoutTextures.Length; ++i) {
			MapNodeLoader.instance.SetDebugTrace("Ship layouts", i);
			MapNodeLoader.instance.LoadNodes((Texture2D)shipLayoutTextures[i]);
			// Each texture's node is taken at index i * 2, and the default layout continues the
			// same stride at Length * 2.
			shipLayouts[i] = MapNodeLoader.instance.GetHorizontalNode(i * 2);
		}
		
		MapNodeLoader.instance.SetDebugTrace("Default ship layout", 0);
		MapNodeLoader.instance.LoadNodes((Texture2D)defaultLayoutTexture);
		defaultLayout = MapNodeLoader.instance.GetHorizontalNode(shipLayoutTextures.Length * 2);
	}

	#region xml
	private string UpdateLanguageReference(XmlElement element) {
		if(element == null) { return null; }

		switch(element.Name) {
			case "ShipTemplate":
				if(!element.HasAttribute("description")) {
					return null;
				}
				
				string sentence = element.GetAttribute("description");
				if (!element.HasAttribute("StringTabKey"))  {
					string tabKey = Language.AddToReverseDictionary(sentence);
					element.SetAttribute("StringTabKey", tabKey);
					// Marks the document to be saved with the new key at the end of ParseXml.
					saveToo = true;

					return tabKey;
				} else {
					return element.GetAttribute("StringTabKey");
				}
		}
		return null;
	}

	bool saveToo;
	protected override void ParseXml(XmlDocument doc, string fileName) {
		saveToo = false;
		XmlElement element = doc.DocumentElement;
		if (element != null) {
			foreach (XmlNode node in element.ChildNodes) {
				if (node.NodeType != XmlNodeType.Element) {
					continue;
				}

				XmlElement layoutElement = (XmlElement)node;
				string key = null;


				bool hasSentence = false;
				string modelName = null;
				string descriptionKey = null;
				int layoutIndex = 0;
				int cost = 0;
				int reqLevel = 0;

				foreach (XmlAttribute attr in layoutElement.Attributes) {
					if (attr.Name == "modelName") {
						modelName = attr.Value;
					}
					else if (attr.Name == "layoutIndex") {
						// int.Parse throws on non-numeric attribute values.
						layoutIndex = int.Parse(attr.Value);
					}
					else if (attr.Name == "description") {
						descriptionKey = attr.Value;
						hasSentence = true;
					}
					else if (attr.Name == "baseCost") {
						cost = int.Parse(attr.Value);
					}
					else if (attr.Name == "minimumCrewLevel") {
						reqLevel = int.Parse(attr.Value);
					}
				}

				if(hasSentence) {
					// descriptionKey keeps the raw description text, which only has to pass the
					// non-empty check below, while key is what gets stored on the template.
					key = UpdateLanguageReference(layoutElement);
				}

				if(!string.IsNullOrEmpty(modelName) && !string.IsNullOrEmpty(descriptionKey)) {
					// A negative layoutIndex defines the default ship on the default layout with
					// minimum level 0. Otherwise the template needs a non-negative cost, a parsed
					// layout and a model name not yet seen. A later template with the same index
					// replaces the earlier one in ships, but both stay in the list.
					if (layoutIndex < 0 && defaultLayout != null) {
						ShipTemplateData d = new ShipTemplateData(modelName, descriptionKey, cost, defaultLayout, layoutIndex, 0);
						d.descriptionKey = key;
						defaultShip = d;
					} else if (cost >= 0 && IsLayoutValid(layoutIndex) && !shipTemplates.ContainsKey(modelName)) {
						ShipTemplateData data = new ShipTemplateData(modelName, descriptionKey, cost, shipLayouts[layoutIndex], layoutIndex, reqLevel);
						data.descriptionKey = key;
						shipTemplates.Add(data.modelName, data);
						shipTemplateList.Add(data);
						ships[layoutIndex] = data;
					}

					if (defaultLayout == null) { Debug.LogError("Default ship layout data creation failed!"); }
					if (!IsLayoutValid(layoutIndex) && layoutIndex < 0 && defaultLayout == null) {
						Debug.LogError("Layout " + layoutIndex + " not valid!");
					}
				}
			}
		}

		// The XML file and the reverse dictionary are saved only if a new key was added.
		if(saveToo) {
			doc.Save(fileName);
			Language.SaveReverseDictionary();
		}
	}
	#endregion xml

	public bool IsLayoutValid(int index) {
		if (index < 0 || index >= shipLayoutTextures.Length) { return false; }
		return shipLayouts[index] != null;
	}

	public List<ShipTemplateData> GetShipTemplates() {
		return shipTemplateList;
	}

	public ShipTemplateData GetShipTemplate(int index) {
		// Out-of-range or empty slots return defaultShip, which is null if no negative-index
		// template was read.
		if(index < 0 || index >= ships.Length || ships[index] == null) {
			return defaultShip;
		}
		return ships[index];
	}
}
