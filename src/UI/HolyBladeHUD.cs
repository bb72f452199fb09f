/*
 * Draws the in-game HUD with immediate-mode GUI. It shows a map panel and a quest panel with fixed
 * content, the player's health and stamina bars, the Q elixir slot with its cooldown, and the
 * current target's name plus a health bar floating above it. OnGUI runs on every GUI event: it
 * re-resolves any missing references, builds the styles once, then draws the elements in a fixed
 * order, so later ones paint over earlier ones. Bars go through DrawValueBar and filled rectangles
 * through DrawPanel, which tint the white texture and restore GUI.color afterwards.
 */
using HolyBlade.Player;
using HolyBlade.Enemies;
using UnityEngine;

namespace HolyBlade.UI
{
    public sealed class HolyBladeHUD : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("Здоровье Галахада.")]
        private PlayerHealth playerHealth;

        [SerializeField]
        [Tooltip("Выносливость Галахада.")]
        private PlayerStamina playerStamina;

        [SerializeField]
        [Tooltip("Эликсир жизни на Q.")]
        private ElixirOfLightController elixir;

        [SerializeField]
        [Tooltip("Компонент выбора цели.")]
        private PlayerTargetingController targeting;

        [SerializeField]
        [Tooltip("Камера, через которую рисуется полоска здоровья цели.")]
        private Camera worldCamera;

        [Header("Цель")]
        [SerializeField]
        [Tooltip("Показывать полоску здоровья над текущей целью.")]
        private bool showTargetWorldHealth = true;

        /// <summary>
        /// World units added upward to the target position before it is projected to the screen.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        [Tooltip("Высота полоски здоровья над точкой цели.")]
        private float targetHealthBarHeight = 0.72f;

        [Header("Цвета")]
        [SerializeField]
        [Tooltip("Цвет здоровья Галахада.")]
        private Color playerHealthColor = new Color(0.72f, 0.04f, 0.025f, 0.96f);

        [SerializeField]
        [Tooltip("Цвет выносливости Галахада.")]
        private Color staminaColor = new Color(0.88f, 0.73f, 0.25f, 0.96f);

        [SerializeField]
        [Tooltip("Цвет здоровья цели.")]
        private Color targetHealthColor = new Color(0.82f, 0.025f, 0.02f, 0.96f);

        /// <summary>
        /// Built lazily in EnsureStyles because GUI.skin can only be used inside OnGUI.
        /// </summary>
        private GUIStyle labelStyle;
        private GUIStyle smallLabelStyle;
        private GUIStyle targetNameStyle;

        private void Awake()
        {
            ResolveReferences();
        }

        private void OnGUI()
        {
            // Runs on every GUI pass, so references that appear after Awake are picked up, such as
            // a camera tagged MainCamera that is added later. Each reference still unassigned
            // costs a lookup per pass.
            ResolveReferences();
            EnsureStyles();
            DrawMiniMapPlaceholder();
            DrawQuestPlaceholder();
            DrawPlayerVitals();
            DrawElixir();
            DrawTargetName();
            DrawTargetWorldHealthBar();
        }

        private void ResolveReferences()
        {
            if (playerHealth == null)
            {
                playerHealth = GetComponent<PlayerHealth>();
            }

            if (playerStamina == null)
            {
                playerStamina = GetComponent<PlayerStamina>();
            }

            if (elixir == null)
            {
                elixir = GetComponent<ElixirOfLightController>();
            }

            if (targeting == null)
            {
                targeting = GetComponent<PlayerTargetingController>();
            }

            if (worldCamera == null)
            {
                worldCamera = Camera.main;
            }
        }

        private void EnsureStyles()
        {
            // All three styles are created together, so checking one is enough.
            if (labelStyle != null)
            {
                return;
            }

            labelStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16,
                fontStyle = FontStyle.Bold,
                normal = { textColor = Color.white }
            };

            smallLabelStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                normal = { textColor = new Color(0.92f, 0.92f, 0.9f, 1f) }
            };

            targetNameStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 22,
                fontStyle = FontStyle.Bold,
                normal = { textColor = new Color(0.95f, 0.05f, 0.02f, 1f) }
            };
        }

        private void DrawMiniMapPlaceholder()
        {
            // IMGUI rects are in pixels from the top-left corner of the screen.
            Rect panel = new Rect(18f, 18f, 160f, 160f);
            DrawPanel(panel, new Color(0.02f, 0.02f, 0.025f, 0.62f));

            GUI.Label(new Rect(panel.x + 12f, panel.y + 8f, panel.width - 24f, 22f), "Карта", labelStyle);

            // The grid lines and centre marker sit at fixed offsets inside the 160-pixel panel,
            // and the previous tint is restored at the end.
            Color oldColor = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.18f);
            GUI.DrawTexture(new Rect(panel.x + 18f, panel.y + 42f, panel.width - 36f, 1f), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(panel.x + 18f, panel.y + 78f, panel.width - 36f, 1f), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(panel.x + 18f, panel.y + 114f, panel.width - 36f, 1f), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(panel.x + 54f, panel.y + 38f, 1f, panel.height - 56f), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(panel.x + 96f, panel.y + 38f, 1f, panel.height - 56f), Texture2D.whiteTexture);

            GUI.color = new Color(0.9f, 0.04f, 0.02f, 0.95f);
            GUI.DrawTexture(new Rect(panel.center.x - 4f, panel.center.y - 4f, 8f, 8f), Texture2D.whiteTexture);
            GUI.color = oldColor;
        }

        private void DrawQuestPlaceholder()
        {
            // The right edge sits 28 pixels from the screen side and the top at 42% of screen
            // height, so the panel follows the resolution.
            Rect panel = new Rect(Screen.width - 248f, Screen.height * 0.42f, 220f, 118f);
            DrawPanel(panel, new Color(0.02f, 0.02f, 0.025f, 0.58f));

            GUI.Label(new Rect(panel.x + 14f, panel.y + 10f, panel.width - 28f, 22f), "Задания", labelStyle);
            GUI.Label(new Rect(panel.x + 14f, panel.y + 42f, panel.width - 28f, 22f), "Остановить скверну", smallLabelStyle);
            GUI.Label(new Rect(panel.x + 14f, panel.y + 66f, panel.width - 28f, 22f), "Найти источник", smallLabelStyle);
        }

        private void DrawPlayerVitals()
        {
            float x = 24f;
            float y = Screen.height - 92f;
            // A missing component draws an empty bar rather than hiding it.
            DrawValueBar(new Rect(x, y, 228f, 18f), playerHealth != null ? playerHealth.Normalized : 0f, playerHealthColor, "Здоровье");
            DrawValueBar(new Rect(x, y + 28f, 228f, 16f), playerStamina != null ? playerStamina.Normalized : 0f, staminaColor, "Стамина");
        }

        private void DrawElixir()
        {
            Rect panel = new Rect(272f, Screen.height - 96f, 52f, 52f);
            float cooldown = elixir != null ? elixir.CooldownNormalized : 0f;
            // The background is reddish when ready, and dark grey while cooling down or when there
            // is no elixir component.
            DrawPanel(panel, elixir != null && elixir.IsReady ? new Color(0.4f, 0.07f, 0.05f, 0.9f) : new Color(0.08f, 0.08f, 0.08f, 0.85f));
            GUI.Label(new Rect(panel.x, panel.y + 4f, panel.width, 22f), "Q", targetNameStyle);
            if (elixir != null && !elixir.IsReady)
            {
                // Rounds up so the number shows 1 until the timer actually ends; for example, 0.3
                // seconds left displays 1. A new centred style is allocated on each call.
                GUI.Label(new Rect(panel.x, panel.y + 29f, panel.width, 20f), Mathf.CeilToInt(elixir.CooldownRemaining).ToString(), new GUIStyle(smallLabelStyle) { alignment = TextAnchor.MiddleCenter });
            }
            else
            {
                GUI.Label(new Rect(panel.x, panel.y + 29f, panel.width, 20f), "Эликсир", new GUIStyle(smallLabelStyle) { alignment = TextAnchor.MiddleCenter });
            }

            // A dark overlay covers the slot from the top by the remaining fraction. At 0.4 on the
            // 52-pixel slot, the top 20.8 pixels are shaded, and the shading shrinks as the
            // cooldown runs out.
            if (cooldown > 0f)
            {
                Color oldColor = GUI.color;
                GUI.color = new Color(0f, 0f, 0f, 0.55f);
                GUI.DrawTexture(new Rect(panel.x, panel.y, panel.width, panel.height * cooldown), Texture2D.whiteTexture);
                GUI.color = oldColor;
            }
        }

        private void DrawTargetName()
        {
            TargetableEnemy target = targeting != null ? targeting.CurrentTarget : null;
            // A dead target stays hidden even while it is still selected.
            if (target == null || !target.IsAlive)
            {
                return;
            }

            Rect panel = new Rect(Screen.width * 0.5f - 180f, 16f, 360f, 32f);
            GUI.Label(panel, target.DisplayName, targetNameStyle);
        }

        private void DrawTargetWorldHealthBar()
        {
            if (!showTargetWorldHealth || targeting == null || worldCamera == null)
            {
                return;
            }

            TargetableEnemy target = targeting.CurrentTarget;
            if (target == null || !target.IsAlive)
            {
                return;
            }

            Vector3 worldPoint = target.TargetPosition + Vector3.up * targetHealthBarHeight;
            Vector3 screenPoint = worldCamera.WorldToScreenPoint(worldPoint);
            // A z of zero or less means the point is behind the camera. Its projected x and y
            // would land on mirrored screen positions, so the bar is skipped.
            if (screenPoint.z <= 0f)
            {
                return;
            }

            float width = 118f;
            // Screen y grows upward while GUI y grows downward, so it is flipped. On a
            // 1080-pixel-high screen, a point at y 800 gives a top of 280. The bar is centred
            // horizontally on the projected point.
            Rect barRect = new Rect(screenPoint.x - width * 0.5f, Screen.height - screenPoint.y, width, 9f);
            // A null label draws the bar with no text.
            DrawValueBar(barRect, target.NormalizedHealth, targetHealthColor, null);
        }

        private void DrawValueBar(Rect rect, float normalized, Color fillColor, string label)
        {
            DrawPanel(rect, new Color(0f, 0f, 0f, 0.58f));
            // The fill is inset 2 pixels on every side, and its width scales with the clamped
            // value. A 228-wide bar at 0.5 fills (228 − 4) × 0.5 = 112 pixels; values outside 0 to
            // 1 are clamped.
            Rect fillRect = new Rect(rect.x + 2f, rect.y + 2f, Mathf.Max(0f, rect.width - 4f) * Mathf.Clamp01(normalized), Mathf.Max(0f, rect.height - 4f));

            Color oldColor = GUI.color;
            GUI.color = fillColor;
            GUI.DrawTexture(fillRect, Texture2D.whiteTexture);
            GUI.color = oldColor;

            if (!string.IsNullOrWhiteSpace(label))
            {
                // The label overlaps the bar and extends 2 pixels above and below it so the text
                // fits.
                GUI.Label(new Rect(rect.x + 8f, rect.y - 2f, rect.width - 16f, rect.height + 4f), label, smallLabelStyle);
            }
        }

        private static void DrawPanel(Rect rect, Color color)
        {
            Color oldColor = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = oldColor;
        }
    }
}
