/*
 * Players entering this trigger are moved to layer 11 and made kinematic, so physics forces no
 * longer push them; leaving restores layer 0 and dynamic physics.
 */
using UnityEngine;

public class PlayerSpawn : MonoBehaviour
{
    // Spawn protection 
    void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.tag == "Player")
        {
            collision.gameObject.layer = 11;
            collision.GetComponent<Rigidbody2D>().isKinematic = true;
        }
    }

    // Enable players collsions again
    void OnTriggerExit2D(Collider2D collision)
    {
        if(collision.tag == "Player")
        {
            collision.gameObject.layer = 0;
            collision.GetComponent<Rigidbody2D>().isKinematic = false;
        }
    }
}
