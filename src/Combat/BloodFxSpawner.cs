/*
 * Spawns three blood effects: a one-shot burst at a hit point, a bleeding stream attached to a
 * body, and a puddle on the ground below a point. Each public entry point uses the given prefab
 * when there is one; otherwise it builds a ParticleSystem at runtime and configures its modules in
 * code. Every spawned object is passed to Object.Destroy with a delay, so callers hold no
 * reference to it. Bleeding is first snapped onto the parent's nearest collider and puddles onto
 * ground found by a downward raycast. All procedural systems share one material that is created
 * lazily and cached in a static field.
 */
using UnityEngine;

namespace HolyBlade.Combat
{
    public static class BloodFxSpawner
    {
        /// <summary>
        /// Created for the first procedural effect and reused by all later ones through
        /// sharedMaterial; nothing here destroys it.
        /// </summary>
        private static Material fallbackBloodParticleMaterial;

        /// <summary>
        /// LookRotation of the normal turns the instance's local forward axis to face out of the
        /// surface. A near-zero normal is replaced by up.
        /// </summary>
        public static void SpawnBloodBurst(ParticleSystem bloodPrefab, Vector3 position, Vector3 normal, float scale)
        {
            if (bloodPrefab != null)
            {
                ParticleSystem instance = Object.Instantiate(
                    bloodPrefab,
                    position,
                    Quaternion.LookRotation(GetSafeNormal(normal)));
                // Multiplies the prefab's own scale rather than replacing it; the 0.01 floor stops
                // a zero or negative scale from collapsing or mirroring the effect.
                instance.transform.localScale *= Mathf.Max(0.01f, scale);
                instance.Play(true);
                Object.Destroy(instance.gameObject, GetParticleLifetime(instance, 4f));
                return;
            }

            SpawnProceduralBloodBurst(position, normal, scale);
        }

        /// <summary>
        /// The snapped position feeds both paths, and parenting makes the emitter follow the body
        /// as it moves.
        /// </summary>
        public static void SpawnBloodBleeding(
            ParticleSystem bloodPrefab,
            Transform parent,
            Vector3 position,
            Vector3 normal,
            float scale,
            float duration)
        {
            Vector3 safeNormal = GetSafeNormal(normal);
            Vector3 snappedPosition = ProjectToParentSurface(parent, position, safeNormal, 0.012f);

            if (bloodPrefab != null)
            {
                ParticleSystem instance = Object.Instantiate(
                    bloodPrefab,
                    snappedPosition,
                    Quaternion.LookRotation(safeNormal),
                    parent);
                instance.transform.localScale *= Mathf.Max(0.01f, scale);
                instance.Play(true);
                // The prefab instance is removed right at the duration, with a floor of 0.5 s,
                // while the procedural path adds 1.2 s after it.
                Object.Destroy(instance.gameObject, Mathf.Max(0.5f, duration));
                return;
            }

            SpawnProceduralBleeding(parent, snappedPosition, safeNormal, scale, duration);
        }

        /// <summary>
        /// Here radius is a uniform scale factor on the prefab; when no prefab is given, the call
        /// falls through to the procedural overload, where radius sets particle and emitter sizes.
        /// </summary>
        public static void SpawnBloodPuddle(
            ParticleSystem bloodPuddlePrefab,
            Vector3 origin,
            float radius,
            float lifetime)
        {
            if (bloodPuddlePrefab == null)
            {
                SpawnBloodPuddle(origin, radius, lifetime);
                return;
            }

            Vector3 groundPosition = GetGroundPosition(origin);
            ParticleSystem instance = Object.Instantiate(bloodPuddlePrefab, groundPosition, Quaternion.identity);
            instance.transform.localScale *= Mathf.Max(0.01f, radius);
            instance.Play(true);
            Object.Destroy(instance.gameObject, Mathf.Max(1f, lifetime));
        }

        /// <summary>
        /// Makes a single burst of 14 to 24 still particles, with random sizes and spins, drawn
        /// flat at the ground point; the colour gradient keeps them mostly opaque and then fades
        /// them over the last 18% of their life.
        /// </summary>
        public static void SpawnBloodPuddle(Vector3 origin, float radius, float lifetime)
        {
            Vector3 groundPosition = GetGroundPosition(origin);
            GameObject root = new GameObject("Лужа_Крови_Частицы");
            root.transform.position = groundPosition;
            root.transform.rotation = Quaternion.identity;

            ParticleSystem particles = root.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.duration = 0.06f;
            main.loop = false;
            // Lifetimes run from 85% to 100% of the request, with floors of 1 and 1.2 s: a
            // lifetime of 3 gives 2.55–3 s, and 0.5 gives 1–1.2 s.
            main.startLifetime = new ParticleSystem.MinMaxCurve(Mathf.Max(1f, lifetime * 0.85f), Mathf.Max(1.2f, lifetime));
            main.startSpeed = 0f;
            // Radius is not floored. Sizes span 0.45 to 0.95 of it and the emission circle is 0.45
            // of it, so a radius of 0 gives zero-size particles.
            main.startSize = new ParticleSystem.MinMaxCurve(radius * 0.45f, radius * 0.95f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.28f, 0.005f, 0.003f, 0.82f),
                new Color(0.08f, 0f, 0f, 0.68f));
            main.gravityModifier = 0f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 48;

            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            // The rate over time is zero and loop is off, so this burst at time 0 is the only
            // emission.
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)14, (short)24) });

            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = radius * 0.45f;
            shape.arc = 360f;

            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.32f, 0.008f, 0.004f), 0f),
                    new GradientColorKey(new Color(0.12f, 0f, 0f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0.82f, 0f),
                    new GradientAlphaKey(0.72f, 0.82f),
                    new GradientAlphaKey(0f, 1f)
                });
            colorOverLifetime.color = gradient;

            ParticleSystemRenderer renderer = root.GetComponent<ParticleSystemRenderer>();
            // HorizontalBillboard draws each particle flat and facing up, so the puddle lies on
            // the ground whatever the camera angle.
            renderer.renderMode = ParticleSystemRenderMode.HorizontalBillboard;
            renderer.sharedMaterial = GetFallbackBloodParticleMaterial();
            renderer.sortingOrder = 2;

            particles.Play();
            // The root lives as long as the longest particles, max(1.2, lifetime), so none is cut
            // off while still fading.
            Object.Destroy(root, Mathf.Max(1.2f, lifetime));
        }

        /// <summary>
        /// The ray starts 2 m above origin and runs 8 m down, so it reaches surfaces from 2 m above
        /// to 6 m below, on every layer and ignoring triggers. RaycastAll results are not sorted,
        /// so each hit is examined.
        /// </summary>
        private static Vector3 GetGroundPosition(Vector3 origin)
        {
            RaycastHit[] hits = Physics.RaycastAll(
                origin + Vector3.up * 2f,
                Vector3.down,
                8f,
                ~0,
                QueryTriggerInteraction.Ignore);

            if (hits != null && hits.Length > 0)
            {
                RaycastHit found = default;
                bool hasValidSurface = false;
                float lowestGroundHitY = float.PositiveInfinity;
                for (int i = 0; i < hits.Length; i++)
                {
                    RaycastHit hit = hits[i];
                    // Surfaces tilted more than about 69.5° from level, such as walls and
                    // ceilings, are skipped.
                    if (hit.collider == null || hit.normal.y < 0.35f)
                    {
                        continue;
                    }

                    // The lowest point wins, not the nearest. If a tabletop is hit at y 0.9 and
                    // the floor at y 0, both pass and the floor is chosen.
                    if (!hasValidSurface || hit.point.y < lowestGroundHitY)
                    {
                        hasValidSurface = true;
                        found = hit;
                        lowestGroundHitY = hit.point.y;
                    }
                }

                if (hasValidSurface)
                {
                    return found.point + found.normal * 0.012f;
                }

                // If every hit was too steep, the nearest hit by ray distance is used and raised
                // straight up instead of along its normal.
                RaycastHit fallback = hits[0];
                for (int i = 1; i < hits.Length; i++)
                {
                    if (hits[i].distance < fallback.distance)
                    {
                        fallback = hits[i];
                    }
                }

                return fallback.point + Vector3.up * 0.012f;
            }

            // With no hit at all, origin's x and z are kept and y becomes 0.012, as if the ground
            // were at height 0.
            return new Vector3(origin.x, 0.012f, origin.z);
        }

        /// <summary>
        /// Finds the nearest enabled collider under parent, including colliders on inactive
        /// children, then pushes the point out by offset along the given normal. A negative offset
        /// counts as 0. closestDistance holds squared distances, which is enough to compare them.
        /// With no parent or no enabled collider, the point comes back unchanged and no offset is
        /// added.
        /// </summary>
        private static Vector3 ProjectToParentSurface(Transform parent, Vector3 position, Vector3 normal, float offset)
        {
            if (parent == null)
            {
                return position;
            }

            Collider[] colliders = parent.GetComponentsInChildren<Collider>(true);
            float closestDistance = float.PositiveInfinity;
            Vector3 closestPoint = position;
            bool found = false;

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (collider == null || !collider.enabled)
                {
                    continue;
                }

                Vector3 point = collider.ClosestPoint(position);
                float distanceSqr = (point - position).sqrMagnitude;
                if (!found || distanceSqr < closestDistance)
                {
                    found = true;
                    closestDistance = distanceSqr;
                    closestPoint = point;
                }
            }

            if (!found)
            {
                return position;
            }

            return closestPoint + normal * Mathf.Max(0f, offset);
        }

        /// <summary>
        /// The root sits 0.04 out along the normal and faces along it, so the spray cone points
        /// away from the surface; the mist is a child that takes the root's pose because
        /// worldPositionStays is false.
        /// </summary>
        private static void SpawnProceduralBloodBurst(Vector3 position, Vector3 normal, float scale)
        {
            Vector3 safeNormal = GetSafeNormal(normal);
            GameObject root = new GameObject("Всплеск_Крови_Частицы");
            root.transform.SetPositionAndRotation(
                position + safeNormal * 0.04f,
                Quaternion.LookRotation(safeNormal));

            ParticleSystem spray = root.AddComponent<ParticleSystem>();
            ConfigureSpray(spray, scale);

            GameObject mistObject = new GameObject("Кровавый_Туман");
            mistObject.transform.SetParent(root.transform, false);
            ParticleSystem mist = mistObject.AddComponent<ParticleSystem>();
            ConfigureMist(mist, scale);

            spray.Play();
            mist.Play();
            // 3.5 s outlasts both systems: the spray emits for 0.24 s and its particles live at
            // most 0.85 s, and the mist emits for 0.18 s with lives of at most 0.55 s.
            Object.Destroy(root, 3.5f);
        }

        private static void SpawnProceduralBleeding(
            Transform parent,
            Vector3 position,
            Vector3 normal,
            float scale,
            float duration)
        {
            Vector3 safeNormal = GetSafeNormal(normal);
            GameObject root = new GameObject("Кровотечение_Демона");
            root.transform.SetPositionAndRotation(
                position + safeNormal * 0.025f,
                Quaternion.LookRotation(safeNormal));
            if (parent != null)
            {
                // worldPositionStays true keeps the pose just set. Because particles simulate in
                // world space, drops already emitted do not follow the body.
                root.transform.SetParent(parent, true);
            }

            ParticleSystem bleed = root.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = bleed.main;
            main.duration = Mathf.Max(0.5f, duration);
            // Emission stops after the duration. The 1.2-second margin after it lets the last
            // drops, which live at most 0.95 s, fall before the root is destroyed.
            main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.95f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.35f * scale, 1.15f * scale);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f * scale, 0.085f * scale);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.55f, 0.015f, 0.006f, 0.95f),
                new Color(0.18f, 0f, 0f, 0.86f));
            main.gravityModifier = 2.6f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 80;

            ParticleSystem.EmissionModule emission = bleed.emission;
            // The rate uses scale clamped to 0–1: a scale of 0.5 gives 16 drops per second, and
            // any scale of 1 or more gives 24. Speed, size and the cone use the unclamped scale,
            // and there is no 0.05 floor here as in the burst.
            emission.rateOverTime = Mathf.Lerp(8f, 24f, Mathf.Clamp01(scale));

            ParticleSystem.ShapeModule shape = bleed.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 12f;
            shape.radius = 0.025f * scale;
            shape.length = 0.04f * scale;

            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = bleed.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1f,
                new AnimationCurve(
                    new Keyframe(0f, 1f),
                    new Keyframe(0.75f, 0.72f),
                    new Keyframe(1f, 0.12f)));

            ParticleSystemRenderer renderer = bleed.GetComponent<ParticleSystemRenderer>();
            // Stretch draws each drop as a streak along its velocity that grows longer as it falls
            // faster.
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.velocityScale = 0.035f;
            renderer.lengthScale = 2.6f;
            renderer.sharedMaterial = GetFallbackBloodParticleMaterial();

            bleed.Play();
            Object.Destroy(root, Mathf.Max(0.5f, duration) + 1.2f);
        }

        /// <summary>
        /// intensity floors scale at 0.05 and multiplies speed, size and the cone. At scale 1,
        /// drops leave at 2.4–6.4 with sizes 0.035–0.13, and at scale 2 both ranges double. The
        /// burst of 34–58 stays under the cap of 120.
        /// </summary>
        private static void ConfigureSpray(ParticleSystem particles, float scale)
        {
            float intensity = Mathf.Max(0.05f, scale);
            ParticleSystem.MainModule main = particles.main;
            main.duration = 0.24f;
            main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.85f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(2.4f * intensity, 6.4f * intensity);
            main.startSize = new ParticleSystem.MinMaxCurve(0.035f * intensity, 0.13f * intensity);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.7f, 0.02f, 0.01f, 0.95f),
                new Color(0.18f, 0f, 0f, 0.88f));
            main.gravityModifier = 1.7f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 120;

            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)34, (short)58) });

            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 24f;
            shape.radius = 0.06f * intensity;
            shape.length = 0.18f * intensity;

            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particles.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1f,
                new AnimationCurve(
                    new Keyframe(0f, 1f),
                    new Keyframe(0.68f, 0.82f),
                    new Keyframe(1f, 0.08f)));

            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.velocityScale = 0.055f;
            renderer.lengthScale = 3.2f;
            renderer.sharedMaterial = GetFallbackBloodParticleMaterial();
        }

        /// <summary>
        /// Makes a brief, faint cloud from a small sphere that gravity barely affects. The
        /// gradient's alpha, which multiplies the already low start alpha, falls from 0.30 to 0.12
        /// at 55% of life and reaches 0 at the end.
        /// </summary>
        private static void ConfigureMist(ParticleSystem particles, float scale)
        {
            float intensity = Mathf.Max(0.05f, scale);
            ParticleSystem.MainModule main = particles.main;
            main.duration = 0.18f;
            main.loop = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.28f, 0.55f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.25f * intensity, 1.2f * intensity);
            main.startSize = new ParticleSystem.MinMaxCurve(0.22f * intensity, 0.56f * intensity);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.44f, 0.015f, 0.01f, 0.30f),
                new Color(0.14f, 0f, 0f, 0.20f));
            main.gravityModifier = 0.15f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 40;

            ParticleSystem.EmissionModule emission = particles.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)12, (short)20) });

            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.12f * intensity;

            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.42f, 0.01f, 0.006f), 0f),
                    new GradientColorKey(new Color(0.08f, 0f, 0f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0.30f, 0f),
                    new GradientAlphaKey(0.12f, 0.55f),
                    new GradientAlphaKey(0f, 1f)
                });
            colorOverLifetime.color = gradient;

            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.sharedMaterial = GetFallbackBloodParticleMaterial();
        }

        /// <summary>
        /// A squared length of 0.001 or less, a length of about 0.03, is treated as no direction
        /// and replaced by up, so LookRotation and the offsets along the normal never receive a
        /// zero vector.
        /// </summary>
        private static Vector3 GetSafeNormal(Vector3 normal)
        {
            return normal.sqrMagnitude > 0.001f ? normal.normalized : Vector3.up;
        }

        /// <summary>
        /// Estimates the prefab's lifetime as main duration plus the start lifetime's constantMax
        /// plus 0.25 s, never less than fallback. A prefab with a 1 s duration and a 2 s lifetime
        /// gives 3.25, which is raised to 4; one with 3 s and 2 s gives 5.25.
        /// </summary>
        private static float GetParticleLifetime(ParticleSystem particles, float fallback)
        {
            if (particles == null)
            {
                return fallback;
            }

            ParticleSystem.MainModule main = particles.main;
            float startLifetime = main.startLifetime.constantMax;
            return Mathf.Max(fallback, main.duration + startLifetime + 0.25f);
        }

        /// <summary>
        /// Tries the URP unlit particle shader, then the built-in unlit particle shader, then
        /// Standard, and uses whichever is found first. The material is built only once; later
        /// calls return the cached instance.
        /// </summary>
        private static Material GetFallbackBloodParticleMaterial()
        {
            if (fallbackBloodParticleMaterial != null)
            {
                return fallbackBloodParticleMaterial;
            }

            Shader shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (shader == null)
            {
                shader = Shader.Find("Particles/Standard Unlit");
            }

            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            fallbackBloodParticleMaterial = new Material(shader)
            {
                name = "M_Blood_Particles_Runtime",
                color = new Color(0.55f, 0.015f, 0.006f, 0.88f)
            };

            return fallbackBloodParticleMaterial;
        }
    }
}
