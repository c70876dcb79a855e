/*
 * Pools the UI bar handlers shown over entities, each paired with its own panic bar. A dictionary
 * ties each entity to its handler. Activation reuses that handler, or takes a free inactive one
 * and creates one when none is free. Inactivation returns the handler to the inactive list and
 * drops the association. Every frame the active handlers are sorted and given spaced depths.
 */
using UnityEngine;
using System.Collections.Generic;

public class BarManager : MonoBehaviour {
	//WARNING! current system for panic bar not prepared for multi-crew situations, cutscene support should be added
	
	public GameObject barHandlerPrefab;
	public GameObject panicBarPrefab;
	public GameObject quickToolUsePrefab;
	public GameObject uiRoot;
	public GameObject panicBarRoot;

	List<BarHandler> barHandlerActivePool;
	List<BarHandler> barHandlerInactivePool;
	Dictionary<Entity, BarHandler> entBarDict;

	private static BarManager myInstance;
	public static BarManager instance {
		get { return myInstance; }
	}
	   
	/// <summary>
	/// The first instance to wake becomes the shared instance; later ones leave it unchanged.
	/// </summary>
	void Awake() {
		if(myInstance == null){
			myInstance = this;
		}
	}
	/// <summary>
	/// The pools are created here, so the public methods need Start to have run first.
	/// </summary>
	void Start () {
		barHandlerActivePool=new List<BarHandler>();
		barHandlerInactivePool=new List<BarHandler>();
		entBarDict=new Dictionary<Entity, BarHandler>();
	}
	private BarHandler InstantiateNewHandler(){
		GameObject tmp= NGUITools.AddChild(uiRoot,barHandlerPrefab);
		BarHandler tmpHandler=tmp.GetComponent<BarHandler>();
		tmpHandler.SetPanicBar(InstantiateNewPanicBar());
		return tmpHandler;
	}
	private PanicBar InstantiateNewPanicBar(){
		Debug.Log("InstantiateNewPanicBar()");
		GameObject tmp=NGUITools.AddChild(panicBarRoot,panicBarPrefab);
		return tmp.GetComponent<PanicBar>();
	}
	public BarHandler ActivatePooledHandler(Entity parent){

		// The parent has to be a GameEntity; the cast throws otherwise.
		GameEntity newEntity = (GameEntity)parent;
		BarHandler retVal= (entBarDict.ContainsKey(parent))? entBarDict[parent]:GetUnassociatedInactiveHandler();
		barHandlerInactivePool.Remove(retVal);
		barHandlerActivePool.Add(retVal);
		// The handler stays hidden when the entity only shows its panic bar, yet the panic bar
		// below is still activated.
		NGUITools.SetActive(retVal.gameObject,!newEntity.onlyShowPanicBar);
		if (!entBarDict.ContainsKey(parent)){
			retVal.InitHandler((GameEntity)parent);
			entBarDict.Add(parent,retVal);
			retVal.name="Bar Container "+parent.ToString();
		}
		if (retVal.panicBar!=null) {
			NGUITools.SetActive(retVal.panicBar.gameObject,true,false);
			retVal.panicBar.SetParent((GameEntity)parent);
		}
		return retVal;
	}
	/// <summary>
	/// Returns the first inactive handler not tied to any entity; when every inactive handler is
	/// still tied, a new one is inserted at the front.
	/// </summary>
	private BarHandler GetUnassociatedInactiveHandler(){
		// With no inactive handlers a new one is created and put at index 0.
		if (barHandlerInactivePool.Count==0){
			barHandlerInactivePool.Add(InstantiateNewHandler());
			return barHandlerInactivePool[0];
		}
		foreach (BarHandler bh in barHandlerInactivePool){
			if (!entBarDict.ContainsValue(bh)){
				return bh;
			}
		}
		barHandlerInactivePool.Insert(0,InstantiateNewHandler());
		return barHandlerInactivePool[0];
	}
	public void InactivatePooledHandler(BarHandler handler){
		if (handler==null)return;
		if (handler.panicBar!=null){
			handler.panicBar.SetParent(null);
			handler.panicBar.ToggleVisible(false);
		}
		barHandlerInactivePool.Add(handler);
		NGUITools.SetActive(handler.gameObject,false);
		barHandlerActivePool.Remove(handler);
		// Dropping the association means the next activation for this entity takes a free handler
		// and calls InitHandler again.
		if (handler.parent!=null)entBarDict.Remove(handler.parent);
	}
	//returns handler
	public BarHandler ToggleBarHandler(Entity parent, bool disable){
		if (disable){
			if (entBarDict.ContainsKey(parent)){
				InactivatePooledHandler(entBarDict[parent]);
			}
		}
		else{
			return ActivatePooledHandler(parent);
		}
		return null;
	}
	public bool IsBarActiveFor(Entity entity){
		return entBarDict.ContainsKey(entity);
	}
	// Update is called once per frame
	void Update () {
		barHandlerActivePool.Sort();

		for (int i=0; i<barHandlerActivePool.Count;i++){
			// Depths are spaced by five in sorted order: 1, 6, 11 and so on.
			int assignedDepth=1+i*5;
			barHandlerActivePool[i].SetNewDepth(assignedDepth);
		}
		UIPanel.ForceSortPanels();
	}
}
