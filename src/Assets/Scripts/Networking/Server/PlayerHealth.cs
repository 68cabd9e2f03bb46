/*
 * Keeps a player's health and shield as synced values that only the server changes. Damage drains
 * the shield first and spills the rest into health, and reaching zero health refills both and
 * sends the player to a respawn point through the movement controller. Clients react to each
 * synced change through hooks that store the bounded value and redraw the small bars over the
 * player and, for the local player, the large bars and text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

[NetworkSettings(channel = 0)]
public class PlayerHealth : NetworkBehaviour
{
    private PlayerMovementController movementController;

    [SerializeField]
    public int maxHealth = 200;

    [SyncVar(hook = "OnChangeHealth")]
    public int currentHealth;

    [SerializeField]
    public int maxShield = 200;

    [SyncVar(hook = "OnChangeShield")]
    public int currentShield;

    public RectTransform healthBar;
    public RectTransform shieldBar;
    private RectTransform bigHealthBar;
    private RectTransform bigShieldBar;
    private Text healthText;
    private Text shieldText;

    //Start is called before the first frame update, runs one time at the beginning of the game
    void Start()
    {
        GeneralSetup();
    }

    private void GetUIGameObjects()
    {
        this.healthText = GameObject.Find("HpText").GetComponent<Text>();
        this.shieldText = GameObject.Find("ShieldText").GetComponent<Text>();
        this.bigHealthBar = GameObject.Find("BigHpBarFront").GetComponent<RectTransform>();
        this.bigShieldBar = GameObject.Find("BigShieldBarFront").GetComponent<RectTransform>();
    }

    private void GeneralSetup()
    {
        // Only the server seeds full values; clients get theirs through the synced fields, so the
        // first UI update here shows whatever values the fields already hold.
        if(isServer)
        {
            this.currentHealth = maxHealth;
            this.currentShield = maxShield;
        }
        GetUIGameObjects();
        movementController = this.GetComponent<PlayerMovementController>();

        UpdateUIHealth();
        UpdateUIShield();
    }

    [Server]
    public void TakeDamage(int amount, NetworkInstanceId netIdHitter)
    {
        if(!isServer)
            return;

        // Damage hits the shield first, e.g. shield 30 taking 50 leaves -20, so the shield drops
        // to 0 and health loses 20; shield 50 taking 30 leaves 20 shield and health untouched.
        int afterBlockAmount = currentShield;
        afterBlockAmount -= amount;
        if(afterBlockAmount >= 0)
        {
            currentShield = afterBlockAmount;
        }
        else
        {
            currentShield = 0;
        }

        if(afterBlockAmount < 0)
        {
            this.currentHealth = currentHealth + afterBlockAmount;
            // At zero or below, both values refill before the player is moved to a random respawn
            // point, which also makes every client warp the player there.
            if(currentHealth <= 0)
            {
                RespawnPlayer();
                movementController.SetPlayerPositionToReSpawn();
            }
        }
    }

    [Server]
    public void AddShield(int amount)
    {
        if(!isServer)
            return;

        // Clamps the sum into 0..maxShield, so a negative amount can drain the shield but never
        // below zero.
        this.currentShield = currentShield + amount;
        if(currentShield > maxShield)
        {
            this.currentShield = maxShield;
        }
        if(currentShield < 0)
        {
            this.currentShield = 0;
        }
    }

    [Server]
    private void RespawnPlayer()
    {
        this.currentHealth = maxHealth;
        this.currentShield = maxShield;
    }

    /// <summary>
    /// The hook stores the bounded value in currentHealth itself before redrawing, because the UI
    /// reads that field.
    /// </summary>
    private void OnChangeHealth(int health)
    {
        health = CorrectHealthBounds(health);
        UpdateUIHealth();
    }

    private void OnChangeShield(int shield)
    {
        shield = CorrectShieldBounds(shield);
        UpdateUIShield();
    }

    /// <summary>
    /// Writes the value into currentHealth clamped to 0..maxHealth, and returns it capped only at
    /// the top.
    /// </summary>
    private int CorrectHealthBounds(int health)
    {
        if(health > maxHealth)
        {
            health = maxHealth;
            this.currentHealth = maxHealth;
        }
        else if(health < 0)
        {
            this.currentHealth = 0;
        }
        else
        {
            this.currentHealth = health;
        }
        return health;
    }
    private int CorrectShieldBounds(int shield)
    {
        if(shield > maxShield)
        {
            shield = maxShield;
            this.currentShield = maxShield;
        }
        else if(shield < 0)
        {
            this.currentShield = 0;
        }
        else
        {
            this.currentShield = shield;
        }
        return shield;
    }

    private void UpdateUIShield()
    {
        shieldBar.localScale = new Vector3((float)currentShield / maxShield, 1, 1);
        if(isLocalPlayer)
        {
            if(this.bigShieldBar == null)
            {
                GetUIGameObjects();
            }
            this.bigShieldBar.localScale = new Vector3((float)currentShield / maxShield, 1, 1);
            this.shieldText.text = string.Format("{0}/{1}", currentShield, maxShield);
        }
    }

    private void UpdateUIHealth()
    {
        // The bar's width is the filled fraction, e.g. 150 of 200 scales x to 0.75.
        healthBar.localScale = new Vector3((float)currentHealth / maxHealth, 1, 1);
        if(isLocalPlayer)
        {
            if(this.bigHealthBar == null)
            {
                GetUIGameObjects();
            }
            this.bigHealthBar.localScale = new Vector3((float)currentHealth / maxHealth, 1, 1);
            this.healthText.text = string.Format("{0}/{1}", currentHealth, maxHealth);
        }
    }
}
