/*
 * Component for a placed block, loaded as a prefab from Resources under the block's name. The
 * static helpers check for, load and instantiate those prefabs, and Init ties an instance to its
 * BlockData and moves it to the block's coordinates. The component also holds per-block sound,
 * sprite and collider settings and decides whether the local player may break it.
 */
using UnityEngine;

public class Block : MonoBehaviour
{
    public const string BLOCKS_RESOURCE_PATH = "Blocks/";
    public const int MAX_BLAST_RESISTANCE = 10;

    [HideInInspector]
    public BlockData data;

    [Header("Properties")]
    public string blockName;
    public string friendlyName;
    public Color minimapColor;
    [Range(0, MAX_BLAST_RESISTANCE)]
    public int blastResistance;

    [Header("Visual")]
    public Sprite sprite;
    public SpriteRenderer renderer;
    
    [Header("Audio")]
    public AudioClip PlaceSound;

    public AudioClip BreakSound;
	
	[Header("Physics")]
	public Collider2D collider;

    /// <summary>
    /// True only if the local player may break blocks and either may break anyone's blocks or
    /// placed this one.
    /// </summary>
    public bool canDestroy =>
        Player.GetLocal().permissions.breakBlocks &&
        (Player.GetLocal().permissions.breakOthersBlocks || Player.GetLocal().Username == data.placedBy);

    #region Static Functions
    public static bool Exists(string blockName) {
        return Resources.Load(BLOCKS_RESOURCE_PATH + blockName) != null;
    }

    public static Block Create(string blockName) {
        if (Exists(blockName)) {
            // Instantiates a copy, whereas Load returns the prefab's own component without copying
            // it.
            return Instantiate(Load(blockName).gameObject).GetComponent<Block>();
        } else return null;
    }

    public static Block Load(string blockName) {
        if (Exists(blockName)) {
            return ((GameObject)Resources.Load(BLOCKS_RESOURCE_PATH + blockName)).GetComponent<Block>();
        } else return null;
    }
    #endregion

    public void Init(BlockData blockData) {
        data = blockData;
        transform.position = data.coords.ToVector();
    }

    public void DestroyBlock(bool fx) {
        if (fx) Effects_Break();
        Destroy(gameObject);
    }

    public void Effects_Place() {
        AudioSource.PlayClipAtPoint(PlaceSound, transform.position);
    }
    public void Effects_Break() {
        AudioSource.PlayClipAtPoint(BreakSound, transform.position);
    }
}
