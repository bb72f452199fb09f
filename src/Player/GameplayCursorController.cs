/*
 * Keeps the mouse cursor hidden and locked during play through one persistent instance. After the
 * first scene loads, EnsureInstance adopts a controller already in the scene, or creates one on a
 * new GameObject that survives scene loads. Awake removes any later duplicate component.
 * ApplyCursorState sets the cursor at start and whenever the window regains focus, and Update
 * re-imposes the settings every frame in case something else changed them.
 */
using UnityEngine;

namespace HolyBlade.Player
{
    /// <summary>
    /// Держит курсор скрытым и заблокированным на время игры.
    /// </summary>
    public sealed class GameplayCursorController : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Скрывать курсор во время игры.")]
        private bool hideCursor = true;

        [SerializeField]
        [Tooltip("Блокировать курсор в центре окна, чтобы камера всегда получала движение мыши.")]
        private bool lockCursor = true;

        /// <summary>
        /// Shared by all copies of the component so duplicates can detect the first one.
        /// </summary>
        private static GameplayCursorController instance;

        /// <summary>
        /// AfterSceneLoad runs after the scene's Awake calls, so a controller placed in the scene
        /// has normally already registered itself through Awake.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void EnsureInstance()
        {
            if (instance != null)
            {
                return;
            }

            GameplayCursorController existing = FindFirstObjectByType<GameplayCursorController>();
            if (existing != null)
            {
                instance = existing;
                existing.ApplyCursorState();
                return;
            }

            GameObject go = new GameObject("GameplayCursorController");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<GameplayCursorController>();
            instance.ApplyCursorState();
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                // Only this component is removed, leaving the rest of the duplicate GameObject
                // intact.
                Destroy(this);
                return;
            }

            instance = this;
            // The whole GameObject, including any other components on it, is kept across scene
            // loads.
            DontDestroyOnLoad(gameObject);
            ApplyCursorState();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            // The platform can release or show the cursor while the window is unfocused, so the
            // state is reapplied on return.
            if (hasFocus)
            {
                ApplyCursorState();
            }
        }

        private void Update()
        {
            // With hideCursor off, Update leaves visibility alone, whereas ApplyCursorState makes
            // the cursor visible.
            if (hideCursor && Cursor.visible)
            {
                Cursor.visible = false;
            }

            CursorLockMode desired = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
            if (Cursor.lockState != desired)
            {
                Cursor.lockState = desired;
            }
        }

        private void ApplyCursorState()
        {
            Cursor.visible = !hideCursor;
            Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
        }
    }
}
