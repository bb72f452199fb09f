/*
 * Makes a demon's eye materials glow with a pulsing red emission, and can add a rising red
 * particle wisp and a point light at each eye. Awake looks for eye bones by name under this object
 * and collects every material on renderers under visualRoot whose name contains eyeMaterialName.
 * It then builds the two eye effects and places them. Each frame, Update computes one sine pulse
 * and uses it to scale the emission color of those materials and the color and intensity of the
 * eye lights, then places the effects again. Each effect follows its eye anchor if there is one;
 * otherwise it goes to a point estimated from the combined renderer bounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HolyBlade.Enemies
{
    /// <summary>
    /// Красные глаза и энергия у демона.
    /// </summary>
    public sealed class DemonEyeEnergyVfx : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("Визуальный корень демона.")]
        private Transform visualRoot;

        [SerializeField]
        [Tooltip("Якорь левого глаза. Если пусто, позиция считается автоматически.")]
        private Transform leftEyeAnchor;

        [SerializeField]
        [Tooltip("Якорь правого глаза. Если пусто, позиция считается автоматически.")]
        private Transform rightEyeAnchor;

        [Header("Материал глаз")]
        [SerializeField]
        [Tooltip("Часть имени материала глаз.")]
        private string eyeMaterialName = "Red_Pbr";

        [SerializeField]
        [ColorUsage(true, true)]
        [Tooltip("HDR-цвет свечения глаз.")]
        private Color emissionColor = new Color(0.65f, 0.008f, 0.003f, 1f);

        [SerializeField]
        [Min(0f)]
        [Tooltip("Скорость пульсации свечения глаз.")]
        private float pulseSpeed = 1.85f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Сила пульсации свечения глаз.")]
        private float pulseAmount = 0.1f;

        [Header("Автопозиция глаз")]
        [SerializeField]
        [Range(0.55f, 0.98f)]
        [Tooltip("Высота глаз относительно общего визуального bounds демона.")]
        private float eyeHeight01 = 0.82f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Горизонтальное расстояние от центра головы до каждого глаза.")]
        private float eyeHorizontalOffset = 0.085f;

        [SerializeField]
        [Tooltip("Смещение глаз вперёд от центра головы.")]
        private float eyeForwardOffset = 0.095f;

        [SerializeField]
        [Tooltip("Дополнительное вертикальное смещение глаз.")]
        private float eyeUpOffset = 0.015f;

        [Header("Красная энергия")]
        [SerializeField]
        [Tooltip("Создавать частицы энергии, поднимающиеся от глаз.")]
        private bool createEnergyParticles = true;

        [SerializeField]
        [Min(0.01f)]
        [Tooltip("Радиус области испускания энергии.")]
        private float particleRadius = 0.018f;

        [SerializeField]
        [Min(0.01f)]
        [Tooltip("Размер частиц энергии.")]
        private float particleSize = 0.018f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Скорость подъёма энергии.")]
        private float upwardSpeed = 0.16f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Интенсивность красного света у каждого глаза.")]
        private float lightIntensity = 0.12f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Дальность красного света у каждого глаза.")]
        private float lightRange = 0.38f;

        /// <summary>
        /// Filled by CacheEyeMaterials. Update writes the pulsing emission color into every entry
        /// on every frame.
        /// </summary>
        private readonly List<Material> eyeMaterials = new List<Material>();
        private readonly List<Renderer> eyeRenderers = new List<Renderer>();
        /// <summary>
        /// A list position is the eye index: 0 is left and 1 is right. CreateEffectsIfNeeded adds
        /// the effects in that order to empty lists, and UpdateEffectPositions relies on that order
        /// when it looks up anchors by index.
        /// </summary>
        private readonly List<Transform> effectRoots = new List<Transform>(2);
        private readonly List<ParticleSystem> energyParticles = new List<ParticleSystem>(2);
        private readonly List<Light> eyeLights = new List<Light>(2);
        /// <summary>
        /// Built on first use and shared by both particle renderers. OnDestroy releases it.
        /// </summary>
        private Material runtimeParticleMaterial;

        private void Awake()
        {
            if (visualRoot == null)
            {
                // The whole demon is the visual root, so an eye mesh beside the body mesh is
                // searched too.
                visualRoot = transform;
            }

            // Anchors are resolved before the effects are built, so CreateEyeEffect can parent
            // each effect to its eye bone. The last call places the effects before the first frame
            // renders.
            ResolveEyeAnchorsFromRig();
            CacheEyeMaterials();
            CreateEffectsIfNeeded();
            UpdateEffectPositions();
        }

        private void Update()
        {
            // With the defaults, pulse swings between 0.9 and 1.1 with a period of about 2π / 1.85
            // ≈ 3.4 s. Multiplying a Color by it scales alpha as well as RGB.
            var pulse = 1f + Mathf.Sin(Time.time * pulseSpeed) * pulseAmount;
            var color = emissionColor * Mathf.Max(0f, pulse);

            for (int i = 0; i < eyeMaterials.Count; i++)
            {
                var material = eyeMaterials[i];
                if (material == null)
                {
                    continue;
                }

                // The keyword is enabled on every frame so emission stays on. The color is written
                // only to shaders that expose _EmissionColor.
                material.EnableKeyword("_EMISSION");
                if (material.HasProperty("_EmissionColor"))
                {
                    material.SetColor("_EmissionColor", color);
                }
            }

            // Placement runs every frame, so effects without an anchor keep tracking the bounds
            // estimate as the demon moves or animates.
            UpdateEffectPositions();
            for (int i = 0; i < eyeLights.Count; i++)
            {
                var light = eyeLights[i];
                if (light == null)
                {
                    continue;
                }

                light.color = color;
                // Intensity uses the raw pulse, not the clamped one. With the defaults it ranges
                // from 0.108 to 0.132.
                light.intensity = lightIntensity * pulse;
                light.range = lightRange;
            }
        }

        private void OnDestroy()
        {
            // The particle material was made here and is used only by this demon's eye effects.
            Destroy(runtimeParticleMaterial);
        }

        private void CacheEyeMaterials()
        {
            eyeMaterials.Clear();
            eyeRenderers.Clear();
            var root = visualRoot != null ? visualRoot : transform;
            // The search includes inactive renderers. A renderer with several matching slots adds
            // each matching material.
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                var renderer = renderers[r];
                // Renderer.materials returns this renderer's own material instances, so emission
                // changes do not reach the shared asset. The match is a case-insensitive substring
                // check, so "Red_Pbr" also matches a material named "red_pbr (Instance)".
                var materials = renderer.materials;
                var hasEyeMaterial = false;
                for (int m = 0; m < materials.Length; m++)
                {
                    var material = materials[m];
                    if (material == null ||
                        material.name.IndexOf(eyeMaterialName, System.StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    hasEyeMaterial = true;
                    eyeMaterials.Add(material);
                }

                if (hasEyeMaterial)
                {
                    eyeRenderers.Add(renderer);
                }
            }
        }

        private void CreateEffectsIfNeeded()
        {
            // If particles are turned off, this returns before any effect root exists, so no eye
            // lights are made either and only the emission pulse runs. The Count check stops a
            // second call from creating duplicates.
            if (!createEnergyParticles || effectRoots.Count > 0)
            {
                return;
            }

            CreateEyeEffect("VFX_Левый_Глаз", 0);
            CreateEyeEffect("VFX_Правый_Глаз", 1);
        }

        private void CreateEyeEffect(string effectName, int eyeIndex)
        {
            var effectRoot = new GameObject(effectName);
            var eyeAnchor = GetEyeAnchor(eyeIndex);
            // The root is parented without keeping its world pose and is then moved to the eye's
            // world position. When an anchor exists, that leaves the local position at zero.
            effectRoot.transform.SetParent(eyeAnchor != null ? eyeAnchor : transform, false);
            effectRoot.transform.position = GetEyePosition(eyeIndex);
            effectRoots.Add(effectRoot.transform);

            // The particle system and the light share one effect root, so both follow the same
            // eye.
            var particles = effectRoot.AddComponent<ParticleSystem>();
            ConfigureEnergyParticles(particles);
            particles.Play(true);
            energyParticles.Add(particles);

            var eyeLight = effectRoot.AddComponent<Light>();
            eyeLight.type = LightType.Point;
            eyeLight.color = emissionColor;
            eyeLight.intensity = lightIntensity;
            eyeLight.range = lightRange;
            eyeLights.Add(eyeLight);
        }

        private void UpdateEffectPositions()
        {
            for (int i = 0; i < effectRoots.Count; i++)
            {
                var effectRoot = effectRoots[i];
                if (effectRoot == null)
                {
                    continue;
                }

                var eyeAnchor = GetEyeAnchor(i);
                if (eyeAnchor != null)
                {
                    // Re-parents only when the anchor has changed, then snaps the root onto the
                    // bone so it moves and turns with the eye.
                    if (effectRoot.parent != eyeAnchor)
                    {
                        effectRoot.SetParent(eyeAnchor, false);
                    }

                    effectRoot.localPosition = Vector3.zero;
                    effectRoot.localRotation = Quaternion.identity;
                }
                else
                {
                    // Without an anchor, the world position is recomputed from the current bounds.
                    // The root stays under this transform.
                    effectRoot.position = GetEyePosition(i);
                }
            }
        }

        private Vector3 GetEyePosition(int eyeIndex)
        {
            var eyeAnchor = GetEyeAnchor(eyeIndex);
            if (eyeAnchor != null)
            {
                return eyeAnchor.position;
            }

            var bounds = GetVisualBounds();
            var headCenter = bounds.center;
            // For example, if the bounds span y = 0 to 2, the eyes sit at 0 + 0.82 × 2 = 1.64. The
            // x and z values come from the bounds center on world axes.
            headCenter.y = Mathf.Lerp(bounds.min.y, bounds.max.y, eyeHeight01);

            // Eye 0 is offset along -transform.right and eye 1 along +transform.right. The
            // defaults give 0.085 sideways, 0.095 forward and 0.015 up.
            var sideSign = eyeIndex == 0 ? -1f : 1f;
            return headCenter +
                   transform.right * (eyeHorizontalOffset * sideSign) +
                   transform.forward * eyeForwardOffset +
                   transform.up * eyeUpOffset;
        }


        private Transform GetEyeAnchor(int eyeIndex)
        {
            return eyeIndex == 0 ? leftEyeAnchor : rightEyeAnchor;
        }

        private void ResolveEyeAnchorsFromRig()
        {
            if (leftEyeAnchor == null)
            {
                // The search starts from this transform, not from visualRoot, and needs an exact,
                // case-sensitive name match.
                leftEyeAnchor = FindChildRecursive(transform, "CC_Base_L_Eye");
            }

            if (rightEyeAnchor == null)
            {
                rightEyeAnchor = FindChildRecursive(transform, "CC_Base_R_Eye");
            }
        }

        private static Transform FindChildRecursive(Transform root, string childName)
        {
            if (root == null || string.IsNullOrWhiteSpace(childName))
            {
                return null;
            }

            // Depth-first pre-order traversal. The first match wins, and the root itself is never
            // compared.
            for (int i = 0; i < root.childCount; i++)
            {
                var child = root.GetChild(i);
                if (child.name == childName)
                {
                    return child;
                }

                var found = FindChildRecursive(child, childName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private Bounds GetVisualBounds()
        {
            var root = visualRoot != null ? visualRoot : transform;
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0)
            {
                // With no renderers, this box is centered 1.55 above the pivot and spans 0.70 to
                // 2.40 in height. At eyeHeight01 0.82, the eyes land at 0.70 + 0.82 × 1.70 ≈ 2.09
                // above the pivot.
                return new Bounds(transform.position + Vector3.up * 1.55f, new Vector3(0.42f, 1.70f, 0.42f));
            }

            // The union starts from a real renderer's bounds. A default Bounds would pull the
            // world origin into the box.
            var bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        private void ConfigureEnergyParticles(ParticleSystem particles)
        {
            // The freshly added system is stopped and cleared first, because Unity rejects changes
            // to settings such as duration while a system is playing.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = particles.main;
            main.duration = 2.2f;
            main.loop = true;
            main.playOnAwake = false;
            // Each particle lives 0.45 to 1.05 s. Its initial speed is small next to the upward
            // velocity applied below.
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 1.05f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.01f, 0.055f);
            main.startSize = new ParticleSystem.MinMaxCurve(particleSize * 0.45f, particleSize);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.75f, 0.025f, 0.01f, 0.26f),
                new Color(0.22f, 0f, 0f, 0.08f));
            // Local simulation keeps live particles attached to the eye as the head moves.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.maxParticles = 22;

            var emission = particles.emission;
            // At 2 to 4 particles per second with at most 1.05 s of life, only about 4 or 5 are
            // alive at once, well under the cap of 22.
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(2f, 4f);

            var shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = particleRadius;

            var velocity = particles.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.Local;
            // With upwardSpeed 0.16, particles rise at 0.104 to 0.192 units per second and drift
            // sideways by at most ±0.018.
            velocity.y = new ParticleSystem.MinMaxCurve(upwardSpeed * 0.65f, upwardSpeed * 1.20f);
            velocity.x = new ParticleSystem.MinMaxCurve(-0.018f, 0.018f);
            velocity.z = new ParticleSystem.MinMaxCurve(-0.018f, 0.018f);

            var colorOverLifetime = particles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            // Alpha fades in to 0.24 by 20% of a particle's life, falls to 0.08 by 75%, and
            // reaches zero at death. Meanwhile the color darkens from bright red to deep red.
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.70f, 0.02f, 0.008f), 0f),
                    new GradientColorKey(new Color(0.16f, 0f, 0f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.24f, 0.2f),
                    new GradientAlphaKey(0.08f, 0.75f),
                    new GradientAlphaKey(0f, 1f)
                });
            colorOverLifetime.color = gradient;

            var sizeOverLifetime = particles.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Size starts at half, peaks at 45% of life, and shrinks to 8% at the end. This
            // multiplies the start size range of 0.0081 to 0.018 set from particleSize.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.5f),
                new Keyframe(0.45f, 1f),
                new Keyframe(1f, 0.08f)));

            var particleRenderer = particles.GetComponent<ParticleSystemRenderer>();
            particleRenderer.renderMode = ParticleSystemRenderMode.Billboard;
            // sharedMaterial assigns the one cached material without creating a per-renderer copy.
            particleRenderer.sharedMaterial = GetParticleMaterial();
        }

        private Material GetParticleMaterial()
        {
            if (runtimeParticleMaterial != null)
            {
                return runtimeParticleMaterial;
            }

            // Tries the URP unlit particle shader first, then the built-in unlit particle shader,
            // then Standard. The result is cached, so this lookup runs once per component.
            var shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (shader == null)
            {
                shader = Shader.Find("Particles/Standard Unlit");
            }

            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            runtimeParticleMaterial = new Material(shader)
            {
                name = "M_Demon_Eye_Energy_Runtime",
                color = new Color(0.70f, 0.02f, 0.008f, 0.28f)
            };
            return runtimeParticleMaterial;
        }
    }
}
