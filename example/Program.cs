/*
 * Builds a small fight in code and then drives it from standard input. FightScene.Build creates a
 * floor, a camera, the player and two demons. Each actor is assembled while inactive, with its
 * private fields filled through reflection. Main then calls EngineHost.LoadScene before it reads
 * any command. Each input line is one command: press and hold toggle a keyboard or mouse control
 * around stepped frames, wait only advances time, and gui and scene print what was drawn and which
 * objects exist.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HolyBlade.Enemies;
using HolyBlade.Player;
using HolyBlade.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HolyBlade.Example
{
    /// <summary>
    /// The scene a scene file would hold, built in code from the game's classes with placeholders
    /// for the art. Objects are built inactive and activated at the end, so Awake runs once every
    /// component is there, as on a scene load.
    /// </summary>
    public static class FightScene
    {
        /// <summary>
        /// CreatePlayer declares each of these names both as a trigger and as a state on the
        /// player's Animator, so a trigger and a state with the same name always exist together.
        /// </summary>
        private static readonly string[] PlayerAttacks = { "Attack_Normal_01", "Finisher_Vertical_01", "Finisher_Diagonal_01" };

        public static void Build()
        {
            CreateFloor();
            // The view direction is lookAt minus position, (0, -1.3, 6.7), so the camera sits
            // behind and above the origin and tilts slightly down toward the demons ahead.
            CreateCamera(new Vector3(0f, 2.4f, -4.2f), new Vector3(0f, 1.1f, 2.5f));
            CreatePlayer(Vector3.zero);
            // Only the first demon gets bones, so the scene holds one demon of each kind.
            CreateDemon("Демон", new Vector3(-0.8f, 0f, 4f), withRig: true);
            CreateDemon("Демон-страж", new Vector3(1.6f, 0f, 6f), withRig: false);
        }

        public static GameObject CreateFloor()
        {
            // A primitive cube comes with a BoxCollider, so the floor is solid. It is scaled to 40
            // x 1 x 40 and lowered by half its height, which puts its top face at y = 0.
            var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.name = "Пол";
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(40f, 1f, 40f);
            return floor;
        }

        public static Camera CreateCamera(Vector3 position, Vector3 lookAt)
        {
            var camera = new GameObject("Main Camera");
            camera.transform.SetPositionAndRotation(position, Quaternion.LookRotation(lookAt - position));
            return camera.AddComponent<Camera>();
        }

        public static GameObject CreatePlayer(Vector3 position)
        {
            var player = new GameObject("Галахад");
            player.SetActive(false);
            player.transform.position = position;
            player.AddComponent<CharacterController>();
            player.AddComponent<PlayerHealth>();
            player.AddComponent<PlayerStamina>();
            player.AddComponent<PlayerMovementCameraRelative>();
            player.AddComponent<PlayerTargetingController>();
            var attacks = player.AddComponent<PlayerAttackController>();
            player.AddComponent<ElixirOfLightController>();
            player.AddComponent<PlayerAnimationDriver>();
            player.AddComponent<HolyBladeHUD>();

            var model = CreateChild(player.transform, "Модель", Vector3.zero);
            var animator = model.gameObject.AddComponent<Animator>();
            // The Animator has no controller assigned here, so every parameter and state the game
            // looks up is declared by name.
            animator.DeclareParameter("RunSpeed", AnimatorControllerParameterType.Float);
            animator.DeclareParameter("IsMoving", AnimatorControllerParameterType.Bool);
            foreach (var attack in PlayerAttacks)
            {
                animator.DeclareParameter(attack, AnimatorControllerParameterType.Trigger);
                animator.DeclareState(attack);
            }

            var leftHand = CreateChild(model, "Левая_Рука", new Vector3(-0.32f, 1.05f, 0.12f));
            var rightHand = CreateChild(model, "Правая_Рука", new Vector3(0.32f, 1.05f, 0.12f));
            // The sword is created at the left hand's origin and passed to the attack controller
            // together with both sockets. If any of these field names is absent, SetField throws.
            SetField(attacks, "sword", CreateChild(leftHand, "Меч", Vector3.zero));
            SetField(attacks, "leftHandSocket", leftHand);
            SetField(attacks, "rightHandSocket", rightHand);
            // Activation comes last, after every reference has been written, so each component's
            // Awake runs with them already set.
            player.SetActive(true);
            return player;
        }

        /// <summary>
        /// A demon facing the origin. withRig adds the rig's bones as empty objects, so the ragdoll
        /// and the eye bones exist; without them it falls as one rigidbody and its eyes are
        /// estimated.
        /// </summary>
        public static TargetableEnemy CreateDemon(string name, Vector3 position, bool withRig)
        {
            var demon = new GameObject(name);
            demon.SetActive(false);
            // ProjectOnPlane drops the vertical part, so the demon turns only about y to face the
            // origin. For (-0.8, 0, 4) it looks along (0.8, 0, -4).
            demon.transform.SetPositionAndRotation(position, Quaternion.LookRotation(Vector3.ProjectOnPlane(-position, Vector3.up)));

            var model = CreateChild(demon.transform, "Модель", Vector3.zero);
            // The body is centred at half its 1.5 m height, so its base rests on y = 0. The head's
            // centre, 1.625 = 1.5 + 0.25 / 2, places the head directly on top of the body.
            CreateBodyPart(model, "Тело", new Vector3(0f, 0.75f, 0f), new Vector3(0.75f, 1.5f, 0.36f), "M_Demon_Body", new Color(0.3f, 0.05f, 0.04f));
            CreateBodyPart(model, "Голова", new Vector3(0f, 1.625f, 0f), new Vector3(0.3f, 0.25f, 0.3f), "M_Demon_Eyes_Red_Pbr", new Color(0.2f, 0.02f, 0.02f));
            // The Animator goes on the model child, where DemonAIController and
            // DemonRagdollController find it through GetComponentInChildren.
            var animator = model.gameObject.AddComponent<Animator>();
            // Attack_01 matches DemonAIController's default attackTrigger, so its parameter check
            // passes and the trigger is set.
            foreach (var trigger in new[] { "Hit_01", "Hit_02", "Execution_In", "Attack_01" })
            {
                animator.DeclareParameter(trigger, AnimatorControllerParameterType.Trigger);
            }

            animator.DeclareState("Demon_Execution_In");
            if (withRig)
            {
                // The bone names and nesting match DemonRagdollController.BoneNames, which looks
                // bones up by name. Heights chain through local offsets: pelvis 0.95, Spine01
                // 1.15, Spine02 1.35, head 1.65.
                var pelvis = CreateChild(model, "CC_Base_Pelvis", new Vector3(0f, 0.95f, 0f));
                var spine = CreateChild(CreateChild(pelvis, "CC_Base_Spine01", new Vector3(0f, 0.2f, 0f)), "CC_Base_Spine02", new Vector3(0f, 0.2f, 0f));
                var head = CreateChild(spine, "CC_Base_Head", new Vector3(0f, 0.3f, 0f));
                CreateChild(head, "CC_Base_L_Eye", new Vector3(-0.06f, 0.1f, 0.14f));
                CreateChild(head, "CC_Base_R_Eye", new Vector3(0.06f, 0.1f, 0.14f));
                foreach (var side in new[] { "L", "R" })
                {
                    var x = side == "L" ? -1f : 1f;
                    // For the left side this puts the upper arm at height 1.5 with the forearm 0.3
                    // below it, and the thigh at 0.85 with the calf at 0.43.
                    CreateChild(CreateChild(spine, $"CC_Base_{side}_Upperarm", new Vector3(0.3f * x, 0.15f, 0f)), $"CC_Base_{side}_Forearm", new Vector3(0f, -0.3f, 0f));
                    CreateChild(CreateChild(pelvis, $"CC_Base_{side}_Thigh", new Vector3(0.15f * x, -0.1f, 0f)), $"CC_Base_{side}_Calf", new Vector3(0f, -0.42f, 0f));
                }
            }

            // All components are added while the demon is inactive, so DemonAIController's Awake
            // already finds the TargetableEnemy added after it.
            demon.AddComponent<DemonRagdollController>();
            demon.AddComponent<EnemyVerticalMeshSplitter>();
            demon.AddComponent<DemonAIController>();
            var enemy = demon.AddComponent<TargetableEnemy>();
            var eyes = demon.AddComponent<DemonEyeEnergyVfx>();
            // The two visualRoot fields take different types: the enemy gets the model's
            // GameObject and the eye effect gets its Transform.
            SetField(enemy, "enemyDisplayName", name);
            SetField(enemy, "visualRoot", model.gameObject);
            SetField(eyes, "visualRoot", model);
            demon.SetActive(true);
            return enemy;
        }

        /// <summary>
        /// Sets a serialized field, as the inspector does in a scene.
        /// </summary>
        public static void SetField(object target, string field, object value)
        {
            // Only non-public instance fields are searched. A public or misspelt name makes
            // GetField return null, and the SetValue call then throws a NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static Transform CreateChild(Transform parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name).transform;
            // Passing false keeps the object's local values, so the local position set next is
            // measured from the parent.
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        private static void CreateBodyPart(Transform parent, string name, Vector3 localPosition, Vector3 size, string materialName, Color color)
        {
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = name;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = localPosition;
            part.transform.localScale = size;
            // Each part gets its own new Material on the Standard shader, named and tinted as
            // given.
            part.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = materialName, color = color };
        }
    }

    /// <summary>
    /// Loads the scene through the engine stand-in's driver, then runs frames of 1/60 s on
    /// commands read from standard input, one a line.
    /// </summary>
    public static class Program
    {
        private const string Usage = "команды: press KEY | hold KEY SECONDS | wait SECONDS | gui | scene (KEY: q, w, a, s, d, mouse0)";

        public static void Main()
        {
            FightScene.Build();
            EngineHost.LoadScene();
            Console.WriteLine(Usage);

            string line;
            // ReadLine returns null when input ends, which ends the program.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # run nothing and are echoed unchanged, so a
                // command script can carry its own notes.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    Console.WriteLine(line);
                    continue;
                }

                Console.WriteLine($"> {line}");
                // The trimmed line is never empty here, so the split always gives Execute at least
                // one word, and repeated spaces between words are dropped.
                var error = Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                if (error != null)
                {
                    Console.WriteLine($"не понял «{line}»: {error}. {Usage}");
                }
            }
        }

        /// <summary>
        /// Returns null on success and otherwise a message. The when guards send a known verb with
        /// the wrong word count to default.
        /// </summary>
        private static string Execute(string[] words)
        {
            switch (words[0])
            {
                // press and hold share one body. Only hold has a third word, so only hold parses
                // seconds, and press keeps 0.
                case "press" when words.Length == 2:
                case "hold" when words.Length == 3:
                    var control = FindControl(words[1]);
                    if (control == null)
                    {
                        return $"нет клавиши {words[1]}";
                    }

                    var seconds = 0f;
                    if (words.Length == 3 && !TryParseSeconds(words[2], out seconds))
                    {
                        return $"не число секунд: {words[2]}";
                    }

                    // The control stays down through one stepped frame plus Run for the rest of
                    // the time. For "hold d 0.5" that is 1/60 s and then 0.5 − 1/60 s, half a
                    // second in all, before release.
                    control.SetPressed(true);
                    EngineHost.Step();
                    EngineHost.Run(seconds - 1f / 60f);
                    control.SetPressed(false);
                    return null;

                case "wait" when words.Length == 2:
                    if (!TryParseSeconds(words[1], out var wait))
                    {
                        return $"не число секунд: {words[1]}";
                    }

                    EngineHost.Run(wait);
                    return null;

                case "gui" when words.Length == 1:
                    // A draw without text prints a block glyph in place of the text.
                    foreach (var draw in EngineHost.RunGUI())
                    {
                        Console.WriteLine($"  {draw.Rect} {draw.Color} {draw.Text ?? "▇"}");
                    }

                    return null;

                case "scene" when words.Length == 1:
                    Console.WriteLine($"  t={Time.time:F2} курсор: visible={Cursor.visible} lockState={Cursor.lockState}");
                    foreach (var go in UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None))
                    {
                        // Every component except Transform is listed by type name. An Animator
                        // with a current state is printed as that state instead.
                        var components = go.GetComponents<Component>().Where(c => !(c is Transform))
                            .Select(c => c is Animator animator && animator.CurrentState != null ? $"Animator({animator.CurrentState})" : c.GetType().Name);
                        Console.WriteLine($"  {go.name} {go.transform.position}: {string.Join(", ", components)}");
                    }

                    return null;

                default:
                    return "неизвестная команда или не то число слов";
            }
        }

        /// <summary>
        /// Only these six names map to controls. Any other key gives null, which Execute reports.
        /// </summary>
        private static ButtonControl FindControl(string key)
        {
            switch (key)
            {
                case "q": return Keyboard.current.qKey;
                case "w": return Keyboard.current.wKey;
                case "a": return Keyboard.current.aKey;
                case "s": return Keyboard.current.sKey;
                case "d": return Keyboard.current.dKey;
                case "mouse0": return Mouse.current.leftButton;
                default: return null;
            }
        }

        private static bool TryParseSeconds(string text, out float seconds)
        {
            // The invariant culture makes "0.5" parse the same way in any locale. Negative values
            // fail the check, and so does NaN, because every comparison with it is false.
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0f;
        }
    }
}
