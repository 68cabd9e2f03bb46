using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Choose a hero, host and leave, move.
public class HeroTests
{
    [Fact]
    public void KeysMoveTheSelectorAndChooseTheHero()
    {
        ChooseHeroNetworkManager manager = Play.Arena();
        RectTransform selector = GameObject.Find("Selector").GetComponent<RectTransform>();
        // Keys do not map in index order: key 1 picks hero 1 at the left, key 2 picks hero 0 in
        // the middle, key 3 picks hero 2 at the right.
        foreach (var (key, x, hero) in new[] { ("1", -275f, 1), ("2", 0f, 0), ("3", 275f, 2) })
        {
            Play.Do("key " + key);
            Assert.Equal(x, selector.localPosition.x);
            Assert.Equal(hero, manager.chosenCharacter);
        }
    }

    [Fact]
    public void HostSpawnsTheChosenHeroAsLocalPlayerAndStopBringsTheSelectionBack()
    {
        ChooseHeroNetworkManager manager = Play.Arena("key 3", "host");
        GameObject hero = Play.Hero;
        Assert.False(manager.characterSelectionCanvas.activeSelf);
        Assert.Equal("IceSwordsman", hero.name);
        Assert.True(hero.GetComponent<PlayerMovementController>().isLocalPlayer);
        Assert.Equal(new Vector3(-3, 0), hero.transform.position);
        Assert.Same(hero, GameObject.FindGameObjectsWithTag("Player").Single());

        Play.Do("stop");
        Assert.True(manager.characterSelectionCanvas.activeSelf);
        // Unity's == is true for a destroyed object even while the C# reference is kept, so
        // Assert.Null would not pass here.
        Assert.True(hero == null);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Player"));
    }

    [Fact]
    public void AClassOutsideTheCharactersIsRefused()
    {
        ChooseHeroNetworkManager manager = Play.Arena();
        // Only indices 0 to 2 are heroes, so 3 is one past the end; hosting with it spawns no
        // player, yet the selection canvas still hides.
        manager.chosenCharacter = 3;
        Play.Do("host", "wait 0.5");
        Assert.Empty(GameObject.FindGameObjectsWithTag("Player"));
        Assert.False(manager.characterSelectionCanvas.activeSelf);
    }

    [Fact]
    public void AxesMoveTheHeroTwoUnitsASecondAndTurnIt()
    {
        // From the spawn at x = -3, one second at two units a second ends at -3 + 2 = -1.
        Play.Arena("key 2", "host", "move 1 0", "wait 1", "move 0 0", "wait 0.5");
        GameObject hero = Play.Hero;
        Assert.Equal(-1f, hero.transform.position.x, 2);
        Assert.Equal(0f, hero.transform.position.y, 2);
        Assert.False(hero.GetComponent<SpriteRenderer>().flipX);
        Assert.False(hero.GetComponent<Animator>().GetBool("Moving"));

        Play.Do("move -1 0", "wait 0.3");
        Assert.True(hero.GetComponent<SpriteRenderer>().flipX);
        Assert.True(hero.GetComponent<Animator>().GetBool("Moving"));
        // Passing -1.1 shows the hero moved left as well as turned.
        Assert.True(hero.transform.position.x < -1.1f);
    }

    [Fact]
    public void PredictionAndServerStateAgreeAfterManyTicks()
    {
        // Each axis moves at two units a second, diagonals too: x = -3 + 2·(1 + 1.3 - 0.7) = 0.2
        // and y = 0 + 2·(1 - 1.3) = -0.6.
        Play.Arena("key 1", "host", "move 1 1", "wait 1", "move 1 -1", "wait 1.3", "move -1 0", "wait 0.7", "move 0 0", "wait 0.5");
        PlayerMovementController movement = Play.Hero.GetComponent<PlayerMovementController>();
        PlayerMovementController.MoveState predicted = Play.Field<PlayerMovementController.MoveState>(movement, "predictedState");
        PlayerMovementController.MoveState server = Play.Field<PlayerMovementController.MoveState>(movement, "serverState");
        // Prediction and server state must match exactly; only the drawn position may be up to
        // 0.05 away.
        Assert.Equal(server.moveNum, predicted.moveNum);
        Assert.Equal(server.xPos, predicted.xPos);
        Assert.Equal(server.yPos, predicted.yPos);
        Assert.Equal(0.2f, server.xPos, 3);
        Assert.Equal(-0.6f, server.yPos, 3);
        Assert.True(Vector3.Distance(new Vector3(server.xPos, server.yPos), Play.Hero.transform.position) < 0.05f);
    }

    [Fact]
    public void AWallOnTheDefaultLayerStopsTheHero()
    {
        // Unblocked, three seconds down would reach y = -6, so a stop between -1.8 and -1 means
        // the wall held.
        Play.Arena("key 2", "host", "move 0 -1", "wait 3");
        float y = Play.Hero.transform.position.y;
        Assert.InRange(y, -1.8f, -1f);
        Play.Do("wait 1");
        // Another second of pushing must not creep the hero into the wall.
        Assert.Equal(y, Play.Hero.transform.position.y);
    }

    [Fact]
    public void RespawnAndWaveSpawnWarpTheHero()
    {
        Play.Arena("key 2", "host", "move 1 0", "wait 1", "move 0 0", "wait 0.5");
        PlayerMovementController movement = Play.Hero.GetComponent<PlayerMovementController>();
        movement.SetPlayerPostionToWaveSpawn();
        Play.Do("wait 0.1");
        // The wave spawn is the origin; the respawn is one of the objects tagged PlayerRespawn.
        Assert.Equal(Vector3.zero, Play.Hero.transform.position);

        movement.SetPlayerPositionToReSpawn();
        Play.Do("wait 0.1");
        Assert.Contains(Play.Hero.transform.position, GameObject.FindGameObjectsWithTag("PlayerRespawn").Select(p => p.transform.position));
    }
}
