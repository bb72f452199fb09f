/*
 * Drives demon enemies through the test engine host and checks their combat rules: damage and its
 * clamp at the execution threshold, area damage, bleeding, death ragdolls and kill credit, split
 * finishers, blood effects, glowing eyes, soft-body halves and the AI's shared attack slots. Each
 * test builds its scene with FightScene, applies hits through ReceiveAttack or ReceiveAreaDamage
 * with attacks made by Hit, then advances simulated time with EngineHost.Step or Run and inspects
 * health, flags, animator triggers and objects found by exact name. Demons start at 100 health, as
 * the first test's 30 → 70 shows, and kill messages are read from captured console output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HolyBlade.Combat;
using HolyBlade.Enemies;
using HolyBlade.Example;
using HolyBlade.Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace HolyBlade.Tests
{
    public sealed class EnemyTests : EngineTest
    {
        // Made after the base constructor has cleared the scene.
        private readonly Transform attacker;

        public EnemyTests()
        {
            // Nothing moves this object, so it stays at the origin; demons placed at positive z
            // are hit from the −z side, which the +z velocity checks on dead bodies rely on.
            attacker = new GameObject("Атакующий").transform;
        }

        [Fact]
        public void Damage_ReactsThenStopsAtTheThresholdInTheExecutionState()
        {
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: false);
            var animator = demon.GetComponentInChildren<Animator>();

            // A plain 30-point hit: 100 falls to 70, the hit reaction trigger is set and the demon
            // is still above the threshold, so it cannot be finished yet.
            demon.ReceiveAttack(Hit(30f), attacker);
            Assert.Equal(70f, demon.CurrentHealth);
            Assert.True(animator.IsTriggerSet("Hit_01"));
            Assert.False(demon.CanBeFinished);

            // 90 more would leave 10, but a clamping hit stops at 25; reaching it switches the
            // animator to the execution-in state and clears the pending Hit_01 trigger.
            demon.ReceiveAttack(Hit(90f), attacker);
            Assert.Equal(25f, demon.CurrentHealth);
            Assert.True(demon.IsWaitingForExecution && demon.CanBeFinished);
            Assert.Equal("Demon_Execution_In", animator.CurrentState);
            Assert.False(animator.IsTriggerSet("Hit_01"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OrdinaryDamage_KillsWhenUnclampedOrOnceWaitingForExecution(bool waiting)
        {
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: false);
            // In the waiting case an 80-point clamped hit first parks the demon at 25; the 30 that
            // follows kills although it clamps, because the demon is already waiting. Otherwise
            // one unclamped 100 goes straight to 0.
            if (waiting)
            {
                demon.ReceiveAttack(Hit(80f), attacker);
            }

            demon.ReceiveAttack(Hit(waiting ? 30f : 100f, clamp: waiting), attacker);

            Assert.False(demon.IsAlive);
            Assert.Equal(0f, demon.CurrentHealth);
        }

        /// <summary>
        /// Rows: allowed, 90 stops at 25 and waits; not allowed, 90 leaves 10 with no waiting; not
        /// allowed, 150 kills outright at 0.
        /// </summary>
        [Theory]
        [InlineData(true, 90f, 25f, true)]
        [InlineData(false, 90f, 10f, false)]
        [InlineData(false, 150f, 0f, false)]
        public void AreaDamage_EntersExecutionOnlyWhenAllowed(bool canEnter, float damage, float health, bool waiting)
        {
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: false);

            demon.ReceiveAreaDamage(damage, attacker, canEnter);

            Assert.Equal(health, demon.CurrentHealth);
            Assert.Equal(waiting, demon.IsWaitingForExecution);
            Assert.Equal(health > 0f, demon.IsAlive);
        }

        [Fact]
        public void Bleeding_WearsHealthDownToTheThresholdOpensExecutionAndNeverKills()
        {
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: false);
            // Bleeding at 5 per second starts with the 70-point hit, which leaves 30.
            FightScene.SetField(demon, "bleedingDamagePerSecond", 5f);
            demon.ReceiveAttack(Hit(70f), attacker);

            // Half a second costs 2.5, giving 27.5 (checked to one decimal), still above the
            // threshold of 25.
            EngineHost.Run(0.5f);
            Assert.Equal(27.5f, demon.CurrentHealth, 1);
            Assert.False(demon.IsWaitingForExecution);

            // Thirty more seconds would take 150, yet health stops at 1, below the 25 of ordinary
            // hits, and the demon is left alive and waiting for execution.
            EngineHost.Run(30f);
            Assert.Equal(1f, demon.CurrentHealth);
            Assert.True(demon.IsAlive && demon.IsWaitingForExecution);
        }

        [Fact]
        public void Death_RagdollsTheRigElseOneRigidbodyFalls_WithBloodAndKillCredit()
        {
            // The rigged demon and the plain one die by different routes inside one captured
            // block: an unclamped ordinary hit and an area hit that may not enter execution.
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: true);
            var other = FightScene.CreateDemon("Второй", new Vector3(0f, 0f, 5f), withRig: false);

            var log = CaptureLog(() =>
            {
                demon.ReceiveAttack(Hit(100f, clamp: false), attacker);
                other.ReceiveAreaDamage(100f, attacker, canEnterExecutionState: false);
            });

            // Both dead demons have AI, animator and body collider switched off, and every
            // rigidbody moves away from the attacker along +z with almost no sideways speed.
            foreach (var dead in new[] { demon, other })
            {
                Assert.False(dead.IsAlive);
                Assert.False(dead.GetComponent<DemonAIController>().enabled);
                Assert.False(dead.GetComponentInChildren<Animator>().enabled);
                Assert.False(dead.transform.Find("Модель/Тело").GetComponent<Collider>().enabled);
                Assert.All(dead.GetComponentsInChildren<Rigidbody>(), body => Assert.True(body.linearVelocity.z > 0.5f && Mathf.Abs(body.linearVelocity.x) < 0.01f));
            }

            // The rig becomes 12 bodies linked by 11 joints, one fewer than the bodies, sharing a
            // total mass of 20 and all thrown upward; the root itself gets no body. The head gets
            // a sphere collider, and the left calf hangs from the thigh by a capsule along its y
            // axis (direction 1).
            var bodies = demon.GetComponentsInChildren<Rigidbody>();
            Assert.Equal(12, bodies.Length);
            Assert.Equal(11, demon.GetComponentsInChildren<CharacterJoint>().Length);
            Assert.Null(demon.GetComponent<Rigidbody>());
            Assert.Equal(20f, bodies.Sum(body => body.mass), 3);
            Assert.All(bodies, body => Assert.True(body.linearVelocity.y > 0f));
            Assert.IsType<SphereCollider>(Named("CC_Base_Head").Single().GetComponent<Collider>());
            var calf = Named("CC_Base_L_Calf").Single();
            Assert.Same(Named("CC_Base_L_Thigh").Single().GetComponent<Rigidbody>(), calf.GetComponent<CharacterJoint>().connectedBody);
            Assert.Equal(1, calf.GetComponent<CapsuleCollider>().direction);
            // Without a rig the single rigidbody sits on the demon's root and no joints are made.
            Assert.Same(other.GetComponent<Rigidbody>(), other.GetComponentsInChildren<Rigidbody>().Single());
            Assert.Empty(other.GetComponentsInChildren<CharacterJoint>());

            Assert.NotEmpty(Named("Лужа_Крови_Частицы"));

            // Each kill logs a running total for Галахад; the second total must be the first plus
            // one, and victim and cause must match the kind of hit.
            var kills = Regex.Matches(log, @"Галахад, всего (\d+)\. Жертва: (\S+), причина: ([^.]+)");
            Assert.Equal(2, kills.Count);
            Assert.Equal(int.Parse(kills[0].Groups[1].Value) + 1, int.Parse(kills[1].Groups[1].Value));
            Assert.Equal(("Демон", "смерть от обычного удара"), (kills[0].Groups[2].Value, kills[0].Groups[3].Value));
            Assert.Equal(("Второй", "смерть от удара по области"), (kills[1].Groups[2].Value, kills[1].Groups[3].Value));
        }

        [Fact]
        public void SplitFinisher_WithoutAMeshSplitter_LeavesTwoBleedingPrototypeHalves()
        {
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: false);
            // Destroy takes effect only after a step, so the splitter is gone before the hit; with
            // spawnPrototypePieces set the finisher then leaves prototype halves.
            Object.Destroy(demon.GetComponent<EnemyVerticalMeshSplitter>());
            FightScene.SetField(demon, "spawnPrototypePieces", true);
            EngineHost.Step();

            // A zero-damage vertical top-down hit is a finisher, so it splits the demon even at
            // full health.
            demon.ReceiveAttack(Hit(0f, kind: PlayerAttackKind.VerticalTopDown), attacker);

            var halves = Named("Половина_Левая").Concat(Named("Половина_Правая")).ToArray();
            Assert.Equal(2, halves.Length);
            Assert.All(halves, half => Assert.NotNull(half.GetComponent<DismemberedBodyPartBloodTrail>()));
            Assert.All(halves, half => Assert.Contains(half.GetComponentsInChildren<Transform>(), t => t.name == "Кровотечение_Демона"));
            Assert.False(Named("Тело").Single().GetComponent<Renderer>().enabled);
            var puddles = Named("Лужа_Крови_Частицы").Length;

            // A 0.2 move of one half lays no new puddle; another 0.4 (0.6 in all) lays exactly
            // one, so a puddle needs more than 0.2 of travel.
            halves[0].transform.position += new Vector3(0.2f, 0f, 0f);
            EngineHost.Step();
            Assert.Equal(puddles, Named("Лужа_Крови_Частицы").Length);
            halves[0].transform.position += new Vector3(0.4f, 0f, 0f);
            EngineHost.Step();
            Assert.Equal(puddles + 1, Named("Лужа_Крови_Частицы").Length);

            // After 8 s the trail lays no more puddles: even a 2-unit move adds none.
            EngineHost.Run(8f);
            var left = Named("Лужа_Крови_Частицы").Length;
            halves[0].transform.position += new Vector3(2f, 0f, 0f);
            EngineHost.Step();
            Assert.Equal(left, Named("Лужа_Крови_Частицы").Length);
        }

        [Fact]
        public void Demon_ShakesOffAHitApproachesAndHurtsThePlayerOncePerAttackThenAgainAfterThePause()
        {
            EngineHost.Run(1.5f);
            var player = FightScene.CreatePlayer(Vector3.zero).GetComponent<PlayerHealth>();
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 4f), withRig: false);
            var animator = demon.GetComponentInChildren<Animator>();
            // Equal minimum and maximum make the pause between attacks exactly 1.8 s.
            FightScene.SetField(demon.GetComponent<DemonAIController>(), "minGlobalPause", 1.8f);
            FightScene.SetField(demon.GetComponent<DemonAIController>(), "maxGlobalPause", 1.8f);

            // The 10-point hit staggers the demon: 0.4 s later it still stands at z 4.
            demon.ReceiveAttack(Hit(10f), attacker);
            EngineHost.Run(0.4f);
            Assert.Equal(4f, demon.transform.position.z, 3);

            // Within 2 more seconds it closes to z 1.6, turns to face −z toward the player at the
            // origin and swings; the blow leaves the player at 0.88 of full health.
            EngineHost.Run(2f);
            Assert.Equal(1.6f, demon.transform.position.z, 3);
            Assert.True(Vector3.Angle(demon.transform.forward, Vector3.back) < 1f);
            Assert.True(animator.IsTriggerSet("Attack_01"));
            Assert.Equal(0.88f, player.Normalized, 3);

            // The animator takes the trigger; the attack ends at 1.2 s, the next starts after the 1.8 s pause.
            animator.ResetTrigger("Attack_01");
            EngineHost.Run(0.8f);
            Assert.False(animator.IsTriggerSet("Attack_01"));
            EngineHost.Run(0.3f);
            Assert.True(animator.IsTriggerSet("Attack_01"));

            // Stepped beyond the reach before the hit moment: the swing misses.
            player.transform.position = new Vector3(0f, 0f, -1f);
            // With the demon at z 1.6 the player is now 2.6 away; the 0.6 s covers the hit moment,
            // and health stays at 0.88.
            EngineHost.Run(0.6f);
            Assert.Equal(0.88f, player.Normalized, 3);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void Attackers_AreLimitedAndStartApartByTheGlobalPause(int limit)
        {
            EngineHost.Run(1.5f);
            FightScene.CreatePlayer(Vector3.zero);
            // Both demons stand about 1.28 from the player, within reach, with a fixed 0.5 s pause
            // between attack starts.
            var demons = TwoDemonsInReach(limit, pause: 0.5f);

            // The first frame lets exactly one start; at 0.4 s the pause still holds the other
            // back, and by 0.6 s a second has started only when the limit is 2.
            EngineHost.Step();
            Assert.Equal(1, demons.Count(IsAttacking));
            EngineHost.Run(0.4f);
            Assert.Equal(1, demons.Count(IsAttacking));
            EngineHost.Run(0.2f);
            Assert.Equal(limit, demons.Count(IsAttacking));
        }

        /// <summary>
        /// Rows: a 10-point hit stuns; an 80-point clamped hit leaves 25 and waits for execution; a
        /// zero-damage vertical finisher kills.
        /// </summary>
        [Theory]
        [InlineData(10f, false)]
        [InlineData(80f, false)]
        [InlineData(0f, true)]
        public void AttackSlot_IsFreedWhenTheAttackerIsHitStunnedOrKilled(float damage, bool kill)
        {
            EngineHost.Run(1.5f);
            var player = FightScene.CreatePlayer(Vector3.zero).GetComponent<PlayerHealth>();
            // No pause, so only the one-attacker limit keeps the second demon waiting.
            var demons = TwoDemonsInReach(1, pause: 0f);
            EngineHost.Step();
            var first = demons.Single(IsAttacking);
            var second = demons.Single(d => d != first);

            // The finisher kills without the hit interrupt, so only the AI's own release frees the slot.
            first.ReceiveAttack(Hit(damage, kind: kill ? PlayerAttackKind.VerticalTopDown : PlayerAttackKind.Normal), attacker);
            // The struck demon's attack trigger is cleared at once, and one step later the freed
            // slot goes to the second demon.
            Assert.False(IsAttacking(first));
            EngineHost.Step();
            Assert.True(IsAttacking(second));

            // The second demon's swing lands within 0.6 s and takes the player to 0.88.
            EngineHost.Run(0.6f);
            Assert.Equal(0.88f, player.Normalized, 3);

            // The second's attack ends and frees the slot; a demon waiting for execution takes none.
            EngineHost.Run(0.7f);
            // Only the stunned first demon, left at 90 health, starts attacking again.
            Assert.Equal(damage == 10f, IsAttacking(first));
        }

        [Fact]
        public void BloodEffects_AreBuiltSnappedGroundedAndDestroyedOnTime()
        {
            FightScene.CreateFloor();
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.transform.position = new Vector3(0f, 1f, 0f);
            var prefab = new GameObject("Префаб_Лужи").AddComponent<ParticleSystem>();
            var bloodPrefab = new GameObject("Префаб_Крови").AddComponent<ParticleSystem>();
            // The blood prefab's main module: duration 1 and start lifetime between 2 and 4, which
            // sets how long its burst copy lives.
            var main = bloodPrefab.main;
            main.duration = 1f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(2f, 4f);

            // Calls with a null prefab build their own effects, found below by the names
            // Всплеск_Крови_Частицы, Кровотечение_Демона and Лужа_Крови_Частицы; calls with a
            // prefab make a copy of it.
            BloodFxSpawner.SpawnBloodBurst(null, new Vector3(0f, 1f, -0.5f), Vector3.back, 1f);
            BloodFxSpawner.SpawnBloodBleeding(null, body.transform, new Vector3(0.2f, 1.1f, -2f), Vector3.back, 1f, 2f);
            BloodFxSpawner.SpawnBloodPuddle(null, new Vector3(0f, 1.6f, 0f), 1f, 5f);
            BloodFxSpawner.SpawnBloodPuddle(prefab, new Vector3(3f, 1f, 0f), 2f, 3f);
            BloodFxSpawner.SpawnBloodBurst(bloodPrefab, new Vector3(0f, 1f, -0.5f), Vector3.back, 1f);
            BloodFxSpawner.SpawnBloodBleeding(bloodPrefab, body.transform, new Vector3(0.2f, 1.1f, -2f), Vector3.back, 1f, 3.2f);

            var bleeding = Named("Кровотечение_Демона").Single();
            // The bleeding is parented to the body and moved from z −2 to −0.537, just outside the
            // cube's near face at −0.5, keeping its x and y.
            Assert.Same(body.transform, bleeding.transform.parent);
            Assert.Equal(new Vector3(0.2f, 1.1f, -0.537f), bleeding.transform.position, new VectorComparer());
            // The puddle dropped at y 1.6 lands at 0.012; the prefab's puddle copy lands the same
            // way at x 3 and is scaled by the 2 it was given.
            Assert.Equal(new Vector3(0f, 0.012f, 0f), Named("Лужа_Крови_Частицы").Single().transform.position, new VectorComparer());
            var copy = Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None).Single(p => p.name.StartsWith("Префаб_Лужи") && p != prefab);
            Assert.Equal(new Vector3(3f, 0.012f, 0f), copy.transform.position, new VectorComparer());
            Assert.Equal(Vector3.one * 2f, copy.transform.localScale);
            // The burst's copy lives the prefab's duration and longest start lifetime (1 + 4 + 0.25 s), the bleeding's its 3.2 s.
            var bloodCopies = Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None).Where(p => p.name == "Префаб_Крови(Clone)").ToArray();
            var burstCopy = bloodCopies.Single(p => p.transform.parent == null);
            var bleedingCopy = bloodCopies.Single(p => p.transform.parent == body.transform);

            // Timeline: by 3.1 s the puddle copy (3 s) is gone while both bleedings remain; by 3.3
            // both bleedings are gone, the copy at its 3.2; the built burst ends between 3.3 and
            // 3.6, the built puddle (5 s) between 3.6 and 5.1, and the burst copy's 5.25 between
            // 5.1 and 5.4. The prefabs themselves are never destroyed.
            EngineHost.Run(3.1f);
            Assert.True(copy == null);
            Assert.NotEmpty(Named("Кровотечение_Демона"));
            Assert.True(bleedingCopy != null);
            EngineHost.Run(0.2f);
            Assert.Empty(Named("Кровотечение_Демона"));
            Assert.True(bleedingCopy == null);
            Assert.NotEmpty(Named("Всплеск_Крови_Частицы"));
            EngineHost.Run(0.3f);
            Assert.Empty(Named("Всплеск_Крови_Частицы"));
            Assert.NotEmpty(Named("Лужа_Крови_Частицы"));
            EngineHost.Run(1.5f);
            Assert.Empty(Named("Лужа_Крови_Частицы"));
            Assert.True(burstCopy != null);
            EngineHost.Run(0.3f);
            Assert.True(burstCopy == null);
            Assert.True(prefab != null && bloodPrefab != null);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DemonEyes_GlowPulseAndCarryLitEnergyAtTheEyes(bool withRig)
        {
            // Each row runs the same checks on a demon with and without a rig.
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig);
            EngineHost.Step();
            // The head's eye material glows with red above 0.4 and the emission keyword on,
            // changes over 0.5 s, while the body's emission stays black.
            var eyes = Named("Голова").Single().GetComponent<Renderer>().material;
            var glow = eyes.GetColor("_EmissionColor");
            Assert.True(eyes.IsKeywordEnabled("_EMISSION") && glow.r > 0.4f);
            EngineHost.Run(0.5f);
            Assert.NotEqual(glow, eyes.GetColor("_EmissionColor"));
            Assert.Equal(Color.black, Named("Тело").Single().GetComponent<Renderer>().material.GetColor("_EmissionColor"));

            // Each eye effect carries a light and a playing particle system. With a rig it sits on
            // the eye bone; without one, at an estimate 0.085 to either side (left at +x), 1.45 up
            // and 0.095 toward −z from the demon at (0, 0, 3).
            foreach (var (effect, bone, estimate) in new[] { ("VFX_Левый_Глаз", "CC_Base_L_Eye", 1f), ("VFX_Правый_Глаз", "CC_Base_R_Eye", -1f) })
            {
                var vfx = Named(effect).Single();
                Assert.NotNull(vfx.GetComponent<Light>());
                Assert.True(vfx.GetComponent<ParticleSystem>().isPlaying);
                var expected = withRig
                    ? Named(bone).Single().transform.position
                    : new Vector3(0.085f * estimate, 1.45f, 2.905f);
                Assert.Equal(expected, vfx.transform.position, new VectorComparer());
            }
        }

        [Fact]
        public void WithoutAVisualRoot_TheEyeMeshBesideTheBodyGlowsAndIsCutAndHidden()
        {
            // A demon built by hand with no visual root: a body cube at the origin and an eye cube
            // 0.8 above it, whose material carries the eye material's name.
            var demon = new GameObject("Демон");
            GameObject.CreatePrimitive(PrimitiveType.Cube).transform.SetParent(demon.transform, false);
            var head = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<Renderer>();
            head.transform.SetParent(demon.transform, false);
            head.transform.localPosition = new Vector3(0f, 0.8f, 0f);
            head.sharedMaterial = new Material(Shader.Find("Standard")) { name = "M_Eyes_Red_Pbr" };
            demon.AddComponent<EnemyVerticalMeshSplitter>();
            var enemy = demon.AddComponent<TargetableEnemy>();
            demon.AddComponent<DemonEyeEnergyVfx>();
            // One step lets the components start, after which the eye mesh already glows.
            EngineHost.Step();
            Assert.True(head.material.GetColor("_EmissionColor").r > 0.4f);

            // The split hides the eye mesh and yields two soft-body halves in total.
            enemy.ReceiveAttack(Hit(0f, kind: PlayerAttackKind.VerticalTopDown), attacker);
            Assert.False(head.enabled);
            Assert.Equal(2, Object.FindObjectsByType<DismemberedSoftBodyJiggle>(FindObjectsSortMode.None).Length);
        }

        [Fact]
        public void SoftBody_VerticesLagBehindTheMotionAndSettleBack()
        {
            // The cube's shared vertices are read before the jiggle component exists, as the rest
            // pose to compare against.
            var piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var body = piece.AddComponent<Rigidbody>();
            var original = piece.GetComponent<MeshFilter>().sharedMesh.vertices;
            piece.AddComponent<DismemberedSoftBodyJiggle>();
            var mesh = piece.GetComponent<MeshFilter>().mesh;

            // Moving at 4 along +x for 0.2 s, every vertex trails its rest position by more than
            // 0.01.
            body.linearVelocity = new Vector3(4f, 0f, 0f);
            EngineHost.Run(0.2f);
            Assert.All(mesh.vertices.Zip(original), v => Assert.True(v.First.x < v.Second.x - 0.01f));

            // Once stopped, after 3 s every vertex is back within 0.001 of rest.
            body.linearVelocity = Vector3.zero;
            EngineHost.Run(3f);
            Assert.All(mesh.vertices.Zip(original), v => Assert.True((v.First - v.Second).magnitude < 0.001f));

            // Destroying the piece also destroys its mesh instance by the next step, which then
            // compares equal to null through Unity's object equality.
            Object.Destroy(piece);
            EngineHost.Step();
            Assert.True(mesh == null);
        }

        /// <summary>
        /// Only kind, damage and clamp vary; the rest, including reach 2.05, is shared. Any kind
        /// other than Normal also turns on the two flags that follow the kind.
        /// </summary>
        private static AttackDefinition Hit(float damage, bool clamp = true, PlayerAttackKind kind = PlayerAttackKind.Normal)
        {
            var finisher = kind != PlayerAttackKind.Normal;
            return AttackDefinition.Create(kind, finisher, finisher, "Attack_Normal_01", "Hit_01", damage, clamp, false,
                2.05f, 1.25f, 75f, 0.58f, 0.12f, 0.18f, 1.35f, true, 20f);
        }

        /// <summary>
        /// Places two demons 0.8 to either side of the z axis at z 1, about 1.28 from a player at
        /// the origin, and gives both AIs the same attacker limit and a fixed pause (minimum equals
        /// maximum).
        /// </summary>
        private static TargetableEnemy[] TwoDemonsInReach(int limit, float pause)
        {
            var demons = new[]
            {
                FightScene.CreateDemon("Левый", new Vector3(-0.8f, 0f, 1f), withRig: false),
                FightScene.CreateDemon("Правый", new Vector3(0.8f, 0f, 1f), withRig: false)
            };
            foreach (var demon in demons)
            {
                var ai = demon.GetComponent<DemonAIController>();
                FightScene.SetField(ai, "maxSimultaneousAttackers", limit);
                FightScene.SetField(ai, "minGlobalPause", pause);
                FightScene.SetField(ai, "maxGlobalPause", pause);
            }

            return demons;
        }

        /// <summary>
        /// A demon counts as attacking while its Attack_01 trigger is set, so anything that clears
        /// the trigger ends the attack for these checks.
        /// </summary>
        private static bool IsAttacking(TargetableEnemy demon) => demon.GetComponentInChildren<Animator>().IsTriggerSet("Attack_01");

        /// <summary>
        /// Exact name match over all GameObjects, so instantiated copies, whose names end in
        /// (Clone), are not found under the prefab's name.
        /// </summary>
        private static GameObject[] Named(string name) =>
            Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).Where(go => go.name == name).ToArray();

        /// <summary>
        /// Redirects Console.Out for the action and restores it in finally, even when the action
        /// throws.
        /// </summary>
        private static string CaptureLog(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        /// <summary>
        /// Vectors count as equal within 0.002 of distance. Every vector hashes to 0, so near-equal
        /// vectors are never split apart by their hash.
        /// </summary>
        private sealed class VectorComparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude < 0.002f;

            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
