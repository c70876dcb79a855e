/*
 * Holds inspector-set channel mixer vectors for a character: one normal set and three champion
 * sets. In Start it passes only the normal set to the GameEntity on the same object, and only when
 * useCustomForNormalCharacter is on, logging an error if no entity is found. The champion sets are
 * not read by this class.
 */
using UnityEngine;

/*
 * Attach to the character root object.
 * 
 * 
 * */
public class CharacterCustomChannelMixerSettings : MonoBehaviour{

    /// <summary>
    /// Left false, Start does nothing and the entity keeps whatever mixer settings it already has.
    /// </summary>
    public bool useCustomForNormalCharacter = false;

    /// <summary>
    /// Each default leaves its own channel at 1 and the others at 0, with w at 1. The constant
    /// channel is all ones.
    /// </summary>
    [Header("Normal Character Channel Mixer Settings")]
    public Vector4 customRedChannel = new Vector4(1, 0, 0, 1);
    public Vector4 customGreenChannel = new Vector4(0, 1, 0, 1);
    public Vector4 customBlueChannel = new Vector4(0, 0, 1, 1);
    public Vector4 customConstantChannel = new Vector4(1, 1, 1, 1);

    /// <summary>
    /// The three champion sets are only exposed for editing here; nothing in this class applies
    /// them.
    /// </summary>
    [Header("Champion 1 Channel Mixer Settings")]
    public Vector4 champion1RedChannel = new Vector4(1, 0, 0, 1);
    public Vector4 champion1GreenChannel = new Vector4(0, 1, 0, 1);
    public Vector4 champion1BlueChannel = new Vector4(0, 0, 1, 1);
    public Vector4 champion1ConstantChannel = new Vector4(1, 1, 1, 1);

    [Header("Champion 2 Channel Mixer Settings")]
    public Vector4 champion2RedChannel = new Vector4(1, 0, 0, 1);
    public Vector4 champion2GreenChannel = new Vector4(0, 1, 0, 1);
    public Vector4 champion2BlueChannel = new Vector4(0, 0, 1, 1);
    public Vector4 champion2ConstantChannel = new Vector4(1, 1, 1, 1);

    [Header("Champion 3 Channel Mixer Settings")]
    public Vector4 champion3RedChannel = new Vector4(1, 0, 0, 1);
    public Vector4 champion3GreenChannel = new Vector4(0, 1, 0, 1);
    public Vector4 champion3BlueChannel = new Vector4(0, 0, 1, 1);
    public Vector4 champion3ConstantChannel = new Vector4(1, 1, 1, 1);
    
    // Use this for initialization
    void Start () {

        //apply settings
        if (useCustomForNormalCharacter) {
            //grab the game entity
            GameEntity entity = GetComponent<GameEntity>();

            // A missing GameEntity only produces an error log naming the object, and the settings
            // are not applied.
            if(entity != null) {
                //set the settings 
                entity.SetChannelMixerSettings(customRedChannel, customGreenChannel, customBlueChannel, customConstantChannel);
            } else {
                Debug.LogError("Channel Mixer Settings couldn't find an attached game entity script! (" + gameObject.name + ")");
            }
        }
    }

    // Update is called once per frame
    void Update () {
	
	}
}
