/*
 * Drives the player through the test engine host: sword attacks, finishers, hitbox maths,
 * targeting, camera-relative movement, the elixir, cursor handling and the HUD, all with simulated
 * mouse and keyboard input. The constructor builds a camera and a player at the origin; each test
 * adds demons, presses buttons through Press and Click, advances time with EngineHost.Step or Run
 * and checks health, stamina, animator states and transforms. Demons from the Demon helper have
 * their AI off, so only the player acts.
 */
using System.Collections.Generic;
using System.Linq;
using HolyBlade.Combat;
using HolyBlade.Enemies;
using HolyBlade.Example;
using HolyBlade.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace HolyBlade.Tests
{
    public class PlayerTests : EngineTest
    {
        private readonly Camera camera;
        private readonly GameObject player;
        private readonly PlayerAttackController attacks;

        public PlayerTests()
        {
            // The camera stands at (0, 2.4, −4), behind the player at the origin on the −z side,
            // where the demons of these tests are not.
            camera = FightScene.CreateCamera(new Vector3(0f, 2.4f, -4f), new Vector3(0f, 1f, 2f));
            player = FightScene.CreatePlayer(Vector3.zero);
            attacks = player.GetComponent<PlayerAttackController>();
        }

        private Animator Animator => player.GetComponentInChildren<Animator>();

        private T Of<T>() where T : Component => player.GetComponent<T>();

        /// <summary>A demon that stands still; the caller steps so targeting sees it.</summary>
        private static TargetableEnemy Demon(float x, float z)
        {
            var demon = FightScene.CreateDemon("Демон", new Vector3(x, 0f, z), false);
            demon.GetComponent<DemonAIController>().enabled = false;
            return demon;
        }

        /// <summary>
        /// The button is held for exactly one frame and released without a step, so the release is
        /// seen only on the next step; two presses need a step between them to count as two.
        /// </summary>
        private static void Press(ButtonControl button)
        {
            button.SetPressed(true);
            EngineHost.Step();
            button.SetPressed(false);
        }

        private static void Click() => Press(Mouse.current.leftButton);

        /// <summary>The fill of a HUD bar: the texture drawn at that top edge.</summary>
        private static Rect Fill(IReadOnlyList<GuiDrawCall> draws, float y) =>
            draws.First(d => d.Texture != null && Mathf.Abs(d.Rect.y - y) < 0.01f).Rect;

        [Fact]
        public void SwordAttackStagesStrikesAndReturnsControl()
        {
            // The demon is 1.80 away (√(0.36 + 2.89)), about 19 degrees to the right of +z.
            var demon = Demon(0.6f, 1.7f);
            var direction = new Vector3(0.6f, 0f, 1.7f).normalized;
            var crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            crate.transform.localScale = Vector3.one * 0.2f;
            // The small crate sits 0.4 from the demon toward the player, at height 0.95, inside
            // the swing's hitbox, to show that loose bodies are struck too.
            crate.transform.position = demon.transform.position - direction * 0.4f + Vector3.up * 0.95f;
            var body = crate.AddComponent<Rigidbody>();
            var sword = player.GetComponentsInChildren<Transform>().First(t => t.name == "Меч");
            var cameraOrigin = camera.transform.localPosition;
            // The demon faces away from the player, so the click has to turn it.
            demon.transform.rotation = Quaternion.LookRotation(direction);
            EngineHost.Step();

            // The click starts the attack at once: the demon is turned to face the player,
            // movement is off, the attack state plays and the sword moves to the right hand.
            Click();
            Assert.True(attacks.IsAttacking);
            Assert.True(Vector3.Angle(demon.transform.forward, -direction) < 1f);
            Assert.False(Of<PlayerMovementCameraRelative>().enabled);
            Assert.Equal("Attack_Normal_01", Animator.CurrentState);
            Assert.Equal("Правая_Рука", sword.parent.name);

            // Step until the strike lands, for at most 60 frames.
            for (var i = 0; i < 60 && demon.CurrentHealth == 100f; i++)
            {
                EngineHost.Step();
            }

            // 34 damage leaves 66; on that frame time is frozen (timeScale 0), the player has
            // closed from 1.80 to 1.25 on the ground plane and faces the demon, and the crate
            // flies forward and up.
            Assert.Equal(66f, demon.CurrentHealth, 0);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1.25f, Vector3.ProjectOnPlane(demon.transform.position - player.transform.position, Vector3.up).magnitude, 3);
            Assert.True(Vector3.Angle(player.transform.forward, direction) < 1f);
            Assert.True(body.linearVelocity.z > 0f && body.linearVelocity.y > 0f);
            // One frame later the camera has left its rest position.
            EngineHost.Step();
            Assert.NotEqual(cameraOrigin, camera.transform.localPosition);

            // By 1.5 s everything is restored: control, the sword in the left hand, timeScale 1
            // and the camera at rest.
            EngineHost.Run(1.5f);
            Assert.False(attacks.IsAttacking);
            Assert.True(Of<PlayerMovementCameraRelative>().enabled);
            Assert.Equal("Левая_Рука", sword.parent.name);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(cameraOrigin, camera.transform.localPosition);
            // One strike only: a second would have taken 34 more.
            Assert.InRange(demon.CurrentHealth, 60f, 66f);
        }

        [Fact]
        public void FinisherKillsByASplit()
        {
            // The demon is 1.8 ahead; 80 area damage brings it low enough to be finished, so the
            // click picks the vertical finisher.
            var demon = Demon(0f, 1.8f);
            var body = demon.GetComponentsInChildren<Renderer>().First(r => r.name == "Тело");
            EngineHost.Step();
            demon.ReceiveAreaDamage(80f, null);

            Click();
            Assert.Equal("Finisher_Vertical_01", Animator.CurrentState);
            // After 2 s it is dead, its body renderer is off and two half renderers exist.
            EngineHost.Run(2f);

            Assert.False(demon.IsAlive);
            Assert.False(body.enabled);
            Assert.Equal(2, Object.FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None).Count(r => r.name.Contains("_Половина_")));
        }

        /// <summary>
        /// At reach 2.05 the expectations equal reach × 0.34 and reach × 0.42 (0.697, 0.861); at 5
        /// and 0.5 that would give 1.7 and 2.1 or 0.17 and 0.21, yet 0.72/1.05 and 0.42/0.62 are
        /// expected.
        /// </summary>
        [Theory]
        [InlineData(2.05f, 0.697f, 0.861f)]
        [InlineData(5f, 0.72f, 1.05f)]
        [InlineData(0.5f, 0.42f, 0.62f)]
        public void CreateDerivesTheHitboxFromReach(float reach, float radius, float offset)
        {
            var attack = AttackDefinition.Create(PlayerAttackKind.Normal, false, false, "A", "H", 10f, true, false,
                reach, 1f, 60f, 0.5f, 0.1f, 0.1f, 1f, true, 20f);

            Assert.Equal(radius, attack.HitRadius, 3);
            Assert.Equal(offset, attack.HitForwardOffset, 3);
            // The hit height is 0.95 whatever the reach, and an attack built this way names no
            // player animation state.
            Assert.Equal(0.95f, attack.HitHeight);
            Assert.Equal(string.Empty, attack.PlayerAnimationStateName);
        }

        [Fact]
        public void ElixirRestoresHealthAndStaminaThenCoolsDown()
        {
            var health = Of<PlayerHealth>();
            var stamina = Of<PlayerStamina>();
            // 60 damage and 50 stamina spent; one Q press then restores both to full.
            health.TakeDamage(60f);
            stamina.TrySpend(50f);

            Press(Keyboard.current.qKey);
            Assert.Equal(1f, health.Normalized);
            Assert.Equal(1f, stamina.Normalized);

            health.TakeDamage(30f);
            // A frame with Q up, so the next press is a fresh one and only the cooldown can refuse
            // it: health stays at 0.7.
            EngineHost.Step();
            Press(Keyboard.current.qKey);
            Assert.Equal(0.7f, health.Normalized, 3);

            // After 15 s the cooldown is over and Q heals again.
            EngineHost.Run(15f);
            Press(Keyboard.current.qKey);
            Assert.Equal(1f, health.Normalized);
        }

        [Fact]
        public void CursorIsHiddenAndLockedAfterSceneLoadAndOnFocus()
        {
            // Loading a scene alone hides and locks the cursor.
            EngineHost.LoadScene();
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // With a second controller added, a reload and a step leave only one.
            new GameObject("Второй").AddComponent<GameplayCursorController>();
            EngineHost.LoadScene();
            EngineHost.Step();
            Assert.Single(Object.FindObjectsByType<GameplayCursorController>(FindObjectsSortMode.None));

            // Regaining focus hides and locks a cursor that was freed.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            EngineHost.SetFocus(true);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void MovesCameraRelativeAndDrivesTheRunAnimation()
        {
            // The camera at x 5 looks toward −x, so W moves the player along −x: 2 to 2.4 units in
            // 0.5 s, z unchanged, facing left, with the run animation on.
            camera.transform.SetPositionAndRotation(new Vector3(5f, 2f, 0f), Quaternion.LookRotation(new Vector3(-5f, -1f, 0f)));
            var w = Keyboard.current.wKey;
            w.SetPressed(true);
            EngineHost.Run(0.5f);

            var position = player.transform.position;
            Assert.InRange(position.x, -2.4f, -2f);
            Assert.Equal(0f, position.z, 3);
            Assert.True(Vector3.Angle(player.transform.forward, Vector3.left) < 1f);
            Assert.True(Animator.GetBool("IsMoving"));
            Assert.True(Animator.GetFloat("RunSpeed") > 0.5f);

            // During the attack the player holds still and IsMoving is false, though W is still
            // down.
            Click();
            position = player.transform.position;
            EngineHost.Run(0.5f);
            Assert.Equal(position, player.transform.position);
            Assert.False(Animator.GetBool("IsMoving"));

            // Once W is released, after 2 s RunSpeed has eased below 0.05.
            w.SetPressed(false);
            EngineHost.Run(2f);
            Assert.False(Animator.GetBool("IsMoving"));
            Assert.True(Animator.GetFloat("RunSpeed") < 0.05f);
        }

        [Fact]
        public void TargetsTheNearestLivingEnemyInRange()
        {
            var targeting = Of<PlayerTargetingController>();
            // Distances from the origin: far 6, near √10 ≈ 3.16, the third 20, beyond range.
            var far = Demon(0f, 6f);
            var near = Demon(-1f, 3f);
            Demon(0f, 20f);
            EngineHost.Step();
            Assert.Same(near, targeting.CurrentTarget);

            // Kept while alive and in range, though another is nearer now.
            player.transform.position = new Vector3(0f, 0f, 5f);
            // At z 5, far is 1 away and near √5 ≈ 2.24.
            EngineHost.Step();
            Assert.Same(near, targeting.CurrentTarget);

            // Killed by 1000 area damage with no execution, near is dropped and far, still in
            // range, is taken.
            near.ReceiveAreaDamage(1000f, null, false);
            EngineHost.Step();
            Assert.Same(far, targeting.CurrentTarget);

            // At z −30 the nearest demon, far, is 36 away, out of range, so there is no target.
            player.transform.position = new Vector3(0f, 0f, -30f);
            EngineHost.Step();
            Assert.Null(targeting.CurrentTarget);
        }

        [Fact]
        public void HudDrawsPanelsVitalsElixirAndTarget()
        {
            var demon = Demon(0f, 4f);
            EngineHost.Step();
            // Q starts the elixir cooldown, drawn as 15; then health is 75 of 100, stamina 50 of
            // 100 and the demon at 50.
            Press(Keyboard.current.qKey);
            Of<PlayerHealth>().TakeDamage(25f);
            Of<PlayerStamina>().TrySpend(50f);
            demon.ReceiveAreaDamage(50f, null);

            // GUI y grows downward, so each bar is found at Screen.height minus its height above
            // the bottom.
            var draws = EngineHost.RunGUI();
            var texts = draws.Select(d => d.Text).ToList();
            Assert.Contains("Карта", texts);
            Assert.Contains("Задания", texts);
            Assert.Contains("15", texts);
            Assert.Contains("Демон", texts);
            // Both bars are 224 wide when full: health fills 168, stamina 112.
            Assert.Equal(224f * 0.75f, Fill(draws, Screen.height - 90f).width, 2);
            Assert.Equal(224f * 0.5f, Fill(draws, Screen.height - 62f).width, 2);
            // The target bar, 114 wide, hangs 0.72 above the demon's target point; its screen y is
            // flipped into GUI space and its fill's top edge lies 2 below that point.
            var bar = camera.WorldToScreenPoint(demon.TargetPosition + Vector3.up * 0.72f);
            Assert.Equal(114f * 0.5f, Fill(draws, Screen.height - bar.y + 2f).width, 2);
        }

        [Fact]
        public void VitalsFollowDemonAttacksAndSwordAttacks()
        {
            var health = Of<PlayerHealth>();
            var stamina = Of<PlayerStamina>();
            // This demon keeps its AI, so within 3 s it hurts the player without killing.
            FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 1.5f), false);
            EngineHost.Run(3f);
            Assert.InRange(health.Normalized, 0.01f, 0.99f);

            // An attack costs 0.2 of stamina; it comes back to 0.85–0.9 in half a second and to
            // full after another second.
            Click();
            Assert.Equal(0.8f, stamina.Normalized, 3);
            EngineHost.Run(0.5f);
            Assert.InRange(stamina.Normalized, 0.85f, 0.9f);
            EngineHost.Run(1f);
            Assert.Equal(1f, stamina.Normalized);
        }

        [Fact]
        public void FinishersTakeTurnsAndTheDiagonalNeedsTheStun()
        {
            // keepAliveForFinisher on: the hit leaves the demon stunned; off: finishable at 20 health without the stun.
            // A finisher keeps the demon's facing, here away from Galahad. The vertical cut lays the
            // halves side by side, the diagonal one above the other.
            foreach (var (stunned, state) in new[] { (true, "Finisher_Vertical_01"), (true, "Finisher_Diagonal_01"), (false, "Finisher_Vertical_01"), (false, "Finisher_Vertical_01") })
            {
                var demon = Demon(0f, 1.8f);
                demon.transform.rotation = Quaternion.identity;
                FightScene.SetField(demon, "keepAliveForFinisher", stunned);
                EngineHost.Step();
                demon.ReceiveAreaDamage(80f, null);
                Assert.Equal(stunned, demon.IsWaitingForExecution);

                Click();
                // Finishers alternate only while the demon is stunned: vertical, then diagonal;
                // unstunned, both passes get the vertical one.
                Assert.Equal(state, Animator.CurrentState);
                Assert.Equal(Vector3.forward, demon.transform.forward);
                EngineHost.Run(2.5f);
                Assert.False(demon.IsAlive);
                var halves = Object.FindObjectsByType<DismemberedSoftBodyJiggle>(FindObjectsSortMode.None);
                var apart = halves[1].transform.position - halves[0].transform.position;
                // A diagonal cut leaves more height than ground distance between the two halves, a
                // vertical cut the reverse.
                Assert.Equal(state == "Finisher_Diagonal_01", Mathf.Abs(apart.y) > Vector3.ProjectOnPlane(apart, Vector3.up).magnitude);
                // The halves are destroyed so the next pass finds only its own two.
                foreach (var half in halves)
                {
                    Object.Destroy(half.gameObject);
                }
            }

            // A demon at full health afterwards gets the normal attack, not a finisher.
            Demon(0f, 1.8f);
            EngineHost.Step();
            Click();
            Assert.Equal("Attack_Normal_01", Animator.CurrentState);
        }

        /// <summary>
        /// Reach 2.05 and, from CreateDerivesTheHitboxFromReach, a hitbox of radius 0.697 centred
        /// 0.861 ahead: (0.2, 1.9) is 1.91 away at 6 degrees, in the cone; (0.5, 0.86) is 0.99 away
        /// at 30 degrees, 0.5 to the side of the hitbox centre, caught only by it; (1.2, 0.86) lies
        /// 1.2 to the side, outside both; (0, 3) is straight ahead but 3 away.
        /// </summary>
        [Theory]
        [InlineData(0.2f, 1.9f, true)]
        [InlineData(0.5f, 0.86f, true)]
        [InlineData(1.2f, 0.86f, false)]
        [InlineData(0f, 3f, false)]
        public void StrikesWithinReachAndAngleOrTheHitbox(float x, float z, bool struck)
        {
            // A 10-degree cone and no turning: (0.5, 0.86) is outside the cone but inside the hitbox sphere.
            FightScene.SetField(attacks, "normalAttack", AttackDefinition.Create(PlayerAttackKind.Normal, false, false, "Attack_Normal_01", "Hit_01", 34f, true, false,
                2.05f, 1.25f, 10f, 0.58f, 0.12f, 0.18f, 1.35f, false, 0f));
            var demon = Demon(x, z);
            EngineHost.Step();

            Click();
            EngineHost.Run(2f);
            Assert.Equal(struck, demon.CurrentHealth < 100f);
        }

        [Fact]
        public void NoStrikeAfterTheActiveWindow()
        {
            // The demon starts 3 away, out of reach, and is moved to 1.5 only after 0.8 s, when
            // the strike window has already closed.
            var demon = Demon(0f, 3f);
            EngineHost.Step();
            Click();
            EngineHost.Run(0.8f);
            demon.transform.position = new Vector3(0f, 0f, 1.5f);
            EngineHost.Run(1f);
            Assert.Equal(100f, demon.CurrentHealth);
        }

        [Fact]
        public void AttackNeedsStaminaAndIsNotRestartedWhilePlaying()
        {
            var stamina = Of<PlayerStamina>();
            // The second click, one frame after the first, comes mid-attack and spends nothing:
            // stamina stays near 0.8.
            Click();
            EngineHost.Step();
            Click();
            Assert.InRange(stamina.Normalized, 0.8f, 0.81f);

            // With the attack over, spending 90 leaves about 0.1, below the 0.2 an attack costs,
            // so the click starts nothing.
            EngineHost.Run(2f);
            Assert.False(attacks.IsAttacking);
            Assert.True(stamina.TrySpend(90f));
            EngineHost.Step();
            Click();
            Assert.False(attacks.IsAttacking);
            Assert.InRange(stamina.Normalized, 0.1f, 0.11f);
        }
    }
}
