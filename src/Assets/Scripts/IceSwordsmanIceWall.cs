/*
 * Syncs the owner's network id and, when asked, sets the sprite sorting order from its height so
 * lower walls draw in front.
 */
using UnityEngine;
using UnityEngine.Networking;

public class IceSwordsmanIceWall : NetworkBehaviour
{
	[SyncVar]
	internal NetworkInstanceId ownerNetId;
	
	public bool setDisplayOrder = false;

    void Start()
    {
        if (setDisplayOrder) {
            GetComponent<SpriteRenderer>().sortingOrder = (int)System.Math.Round(transform.position.y * 10, System.MidpointRounding.AwayFromZero) * -1;
        }
    }
}
