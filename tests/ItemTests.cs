/*
 * Exercises item behaviour on a simulated host. It covers a breakable that drops a tarot card when
 * hit, the velvet table that turns a held card into level scrap, and the purple idol that sets off
 * the flood trap. Each test builds its scene from stub GameObjects and fills private serialized
 * fields through Host.Set. It then advances time with Host.Frame or Host.Run and checks what the
 * stubs recorded: animator triggers, one-shot clip lists, spawn state and transforms. Plugin
 * config values are set before the first frame runs.
 */
using System.Collections.Generic;
using System.Linq;
using Stubs;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tartarus.Tests
{
    /// <summary>Breakables and tarot cards, the velvet table, and the purple idol with its flood trap.</summary>
    public class ItemTests : HostTest
    {
        /// <summary>
        /// Builds a vase at (0,0,5) with the animator, audio source and child light that the break
        /// path touches. floorCard is the only entry of possibleDropsBlock2, so any drop that is
        /// not the world tarot has to be that card.
        /// </summary>
        static BreakableObject Breakable(GameObject floorCard, GameObject worldTarot)
        {
            var vase = New("Vase", new Vector3(0, 0, 5));
            vase.AddComponent<Animator>();
            vase.AddComponent<AudioSource>();
            // The light child sits at (0,1,5), which is the exact position later asserted for the
            // dropped card.
            New("Vase light", new Vector3(0, 1, 5), vase).AddComponent<Light>();
            var breakable = vase.AddComponent<BreakableObject>();
            Host.Set(breakable, "possibleDropsBlock2", new List<GameObject> { floorCard });
            Host.Set(breakable, "worldTarot", worldTarot);
            Host.Set(breakable, "breakSound", Clip("Break"));
            return breakable;
        }

        /// <summary>
        /// Returns the first TarotCard found in the scene, so it only identifies the drop while at
        /// most one card exists.
        /// </summary>
        static TarotCard Dropped() => UnityEngine.Object.FindObjectOfType<TarotCard>();

        [Fact]
        public void AHitBreaksTheObjectAndDropsACardOfTheHittersFloorThatSpinsUntilHeld()
        {
            Interior().currTartarusFloor = 1;
            // A tarot chance of 100 and a world chance of 0 make every hit drop the floor card, so
            // the test is deterministic.
            Plugin.TarotSpawnChance.Value = 100;
            Plugin.WorldTarotSpawnChance.Value = 0;
            var breakable = Breakable(CardPrefab("Chariot card"), CardPrefab("World card"));
            Host.Frame();

            // local is the player who hits. Hit must report true for an accepted hit.
            Assert.True(((IHittable)breakable).Hit(1, Vector3.forward, local, true));

            Assert.Contains("Break", breakable.GetComponent<Animator>().triggers);
            Assert.Single(breakable.GetComponent<AudioSource>().oneShots);
            var card = Dropped();
            Assert.Equal("Chariot card(Clone)", card.name);
            // The rarity equals the floor set on the interior above, 1.
            Assert.Equal(1, card.tarotRarity);
            Assert.True(card.NetworkObject.IsSpawned);
            Assert.Equal(new Vector3(0, 1, 5), card.transform.position);
            // One second of spin turns the card about 8 degrees around y. The ±0.5 range absorbs
            // frame-step error.
            Host.Run(1f);
            Assert.InRange(card.transform.eulerAngles.y, 7.5f, 8.5f);
            Assert.True(card.tarotLight.activeSelf);

            // After the card is held, one frame lets it react. Then the angle is sampled, and it
            // must stay exactly the same over a further second with the light switched off.
            Hold(local, card);
            Host.Frame();
            float angle = card.transform.eulerAngles.y;
            Host.Run(1f);
            Assert.Equal(angle, card.transform.eulerAngles.y);
            Assert.False(card.tarotLight.activeSelf);
        }

        [Fact]
        public void TheWorldChanceDropsTheWorldTarotWithRarity20()
        {
            Interior().currTartarusFloor = 1;
            Plugin.TarotSpawnChance.Value = 100;
            // A world chance of 100 wins over the floor card. The drop is the worldTarot prefab,
            // and its rarity is fixed at 20 instead of the floor number.
            Plugin.WorldTarotSpawnChance.Value = 100;
            var breakable = Breakable(CardPrefab("Chariot card"), CardPrefab("World card"));
            Host.Frame();

            ((IHittable)breakable).Hit(1, Vector3.forward, local, true);

            Assert.Equal("World card(Clone)", Dropped().name);
            Assert.Equal(20, Dropped().tarotRarity);
        }

        /// <summary>
        /// Shared by Table and Card, so Table has to run before any Card call in a test.
        /// </summary>
        GameObject cardPrefab;

        /// <summary>
        /// Builds the velvet table. Igor's animator receives the conversion trigger, and the table
        /// top at (0,1,0) is where the spawned item appears. Only TarotCard is in
        /// applicableObjects. Two scrap entries are added to the current level: the tarot prefab
        /// and a gold vase whose narrow 100–101 value range pins the expected scrap value.
        /// </summary>
        VelvetTableController Table()
        {
            cardPrefab = CardPrefab("Tower card");
            var table = New("Velvet table", Vector3.zero);
            table.AddComponent<AudioSource>();
            var controller = table.AddComponent<VelvetTableController>();
            controller.igorAnimator = New("Igor", Vector3.zero).AddComponent<Animator>();
            controller.instantiatePosition = New("Table top", new Vector3(0, 1, 0), table).transform;
            controller.applicableObjects = new List<GrabbableObject> { cardPrefab.GetComponent<TarotCard>() };
            controller.cardSound1 = Clip("Card 1");
            controller.cardSound2 = Clip("Card 2");
            controller.summonStartSound = Clip("Summon start");
            controller.summonFinishSound = Clip("Summon finish");
            // The vase prefab needs a NetworkObject to be spawned and a GrabbableObject to carry
            // its scrapValue.
            var vasePrefab = Host.Prefab("Gold vase");
            vasePrefab.AddComponent<NetworkObject>();
            vasePrefab.AddComponent<GrabbableObject>();
            var scrap = RoundManager.Instance.currentLevel.spawnableScrap;
            scrap.Add(new SpawnableItemWithRarity { rarity = 100, spawnableItem = new Item { itemName = "Tarot", itemId = 152767, minValue = 10, maxValue = 20, spawnPrefab = cardPrefab } });
            scrap.Add(new SpawnableItemWithRarity { rarity = 1, spawnableItem = new Item { itemName = "Gold vase", itemId = 7, minValue = 100, maxValue = 101, spawnPrefab = vasePrefab } });
            return controller;
        }

        TarotCard Card(int rarity)
        {
            // Clones the shared prefab at (0,0,2), away from the table, and then overrides its
            // rarity.
            var card = UnityEngine.Object.Instantiate(cardPrefab, new Vector3(0, 0, 2), Quaternion.identity).GetComponent<TarotCard>();
            card.tarotRarity = rarity;
            return card;
        }

        [Fact]
        public void TheTableTurnsAHeldCardIntoLevelScrapWorthItsRarity()
        {
            var table = Table();
            // Both multipliers feed into the vase value: the level's 1.5 and the configured
            // velvet-room 2. Together with the card's rarity of 2 and the 100–101 range, the test
            // expects exactly 240.
            RoundManager.Instance.scrapValueMultiplier = 1.5f;
            Plugin.VelvetRoomScrapValueMultiplier.Value = 2f;
            var card = Card(2);
            Hold(local, card);
            Host.Frame();

            // Discarding takes the card out of the local player's hand and destroys it. It
            // triggers Igor's TurnCardIntoItem and plays cardSound1 first.
            table.DiscardHeldItem();
            Host.Frame();

            Assert.Null(local.currentlyHeldObjectServer);
            Assert.True(card == null);
            Assert.Contains("TurnCardIntoItem", table.igorAnimator.triggers);
            Assert.Equal(new[] { table.cardSound1 }, table.GetComponent<AudioSource>().oneShots);
            var elevator = StartOfRound.Instance.elevatorTransform;
            // The spawn delay lies between 7.8 and 8.0 seconds: nothing is parented under the
            // elevator at 7.8 s, and the vase is there by 8.0 s.
            Host.Run(7.8f);
            Assert.Equal(0, elevator.childCount);
            Host.Run(0.2f);
            var vase = elevator.GetChild(0).GetComponent<GrabbableObject>();
            Assert.Equal("Gold vase(Clone)", vase.name);
            // The vase appears 0.25 above the table top at (0,1,0).
            Assert.Equal(new Vector3(0, 1.25f, 0), vase.transform.position);
            Assert.True(vase.NetworkObject.IsSpawned);
            Assert.Equal(240, vase.scrapValue);
            // The level total matches the vase value alone, so the conversion adds its value to
            // totalScrapValueInLevel.
            Assert.Equal(vase.scrapValue, RoundManager.Instance.totalScrapValueInLevel);
            // Five one-shots play over the whole conversion. Only the first is pinned to
            // cardSound1.
            Assert.Equal(5, table.GetComponent<AudioSource>().oneShots.Count);
            // The flag is cleared once the item spawns, so the table can accept another card.
            Assert.False(table.turningCardIntoItem);
        }

        [Fact]
        public void TheTableTakesNeitherAnotherItemNorASecondCardWhileOneIsTurning()
        {
            // Three discards follow. A flashlight is refused because it is not in
            // applicableObjects. The first card is taken. A second card is refused while the first
            // is still turning.
            var table = Table();
            var flashlight = Item<GrabbableObject>("Flashlight", new Vector3(0, 0, 3));
            Hold(local, flashlight);
            Host.Frame();

            table.DiscardHeldItem();
            Assert.Same(flashlight, local.currentlyHeldObjectServer);
            // The first card is discarded with no frame in between, so acceptance happens at once,
            // inside DiscardHeldItem.
            Hold(local, Card(1));
            table.DiscardHeldItem();
            var second = Card(3);
            Hold(local, second);
            table.DiscardHeldItem();
            Host.Frame();

            Assert.Same(second, local.currentlyHeldObjectServer);
            // One trigger proves that only the first card started a conversion.
            Assert.Single(table.igorAnimator.triggers);
            Assert.True(flashlight != null);
        }

        [Fact]
        public void TheIdolFoundInTheBoxStartsTheFloodOnceWhenMovedAndActivatesOnItsFirstPickup()
        {
            var idol = Item<PurpleIdol>("Purple idol", new Vector3(10, 0, 0));
            var idolAnimator = idol.gameObject.AddComponent<Animator>();
            Host.Set(idol, "animator", idolAnimator);
            Host.Set(idol, "pickupSource", idol.gameObject.AddComponent<AudioSource>());
            Host.Set(idol, "pickupSound", Clip("Pickup"));
            var trap = New("Flood trap", Vector3.zero).AddComponent<Block2FloodTrapController>();
            var trapAnimator = trap.gameObject.AddComponent<Animator>();
            var door = trap.gameObject.AddComponent<AudioSource>();
            var face = New("Face", Vector3.zero).AddComponent<AudioSource>();
            Host.Set(trap, "m_Animator", trapAnimator);
            Host.Set(trap, "doorAudioSource", door);
            Host.Set(trap, "faceAudioSources", new List<AudioSource> { face });
            Host.Set(trap, "purpleIdolDetectBox", New("Idol box", Vector3.zero).transform);
            Host.Set(trap, "doorCloseSound", Clip("Door close"));
            Host.Set(trap, "tentaclesShiftSound", Clip("Tentacles"));
            // The idol settles at the detect box's position before being picked up. Through 3.1
            // seconds, that placement alone starts no flood.
            Host.Run(1.5f);
            idol.targetFloorPosition = Vector3.zero;
            Host.Run(1.6f);
            Assert.Empty(trapAnimator.triggers);

            // The pickup and the move off the box happen in the same frame.
            Hold(local, idol);
            idol.transform.position = new Vector3(0, 1, 0);
            Host.Frame();

            Assert.Equal(new[] { "Activate" }, idolAnimator.triggers);
            Assert.Single(idol.GetComponent<AudioSource>().oneShots);
            // A single move fires FloodStart and plays the door close and tentacle shift sounds,
            // in that order.
            Assert.Equal(new[] { "FloodStart" }, trapAnimator.triggers);
            Assert.Equal(new[] { "Door close", "Tentacles" }, door.oneShots.Select(c => c.name));
            Host.Run(0.3f);
            // The face audio source ramps to 0.3 volume after 0.3 seconds.
            Assert.Equal(0.3f, face.volume);
            // A second move and a further half second add no trigger on either animator, so both
            // the flood and the idol's activation happen only once.
            idol.transform.position = new Vector3(0, 2, 0);
            Host.Run(0.5f);
            Assert.Single(trapAnimator.triggers);
            Assert.Single(idolAnimator.triggers);
        }
    }
}
