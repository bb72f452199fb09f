/*
 * Checks that a vertical finisher cuts a rigged demon's enabled renderers into two capped mesh
 * pieces. Each test builds a player and a demon through FightScene, calls ReceiveAttack with the
 * shared VerticalFinisher, and then finds any spawned pieces by their DismemberedSoftBodyJiggle
 * component. The first test checks the halves against a plane taken from the player's position and
 * the combined renderer bounds. The second checks that a plane missing every enabled mesh spawns
 * nothing.
 */
using System.Linq;
using HolyBlade.Combat;
using HolyBlade.Enemies;
using HolyBlade.Example;
using UnityEngine;
using Xunit;

namespace HolyBlade.Tests
{
    public sealed class SplitterTests : EngineTest
    {
        /// <summary>
        /// It deals 100 damage, has dismemberOnHit set and needs no finisher-ready target, so one
        /// hit both kills and cuts.
        /// </summary>
        private static readonly AttackDefinition VerticalFinisher = AttackDefinition.Create(
            PlayerAttackKind.VerticalTopDown, finisherAttack: true, requiresFinisherReadyTarget: false, "Finisher_Vertical_01", null,
            damage: 100f, clampToFinisherThreshold: false, dismemberOnHit: true, 2.05f, 1.4f, 60f, 0.3f, 0.2f, 0.4f, 1f, false, 10f);

        [Fact]
        public void VerticalFinisherCutsTheBodyMeshIntoTwoCappedHalvesAndHidesTheOriginal()
        {
            // Struck from off to the side, the vertical plane runs through the body's centre along
            // the line of attack and meets the cube's edges away from their middles.
            var player = FightScene.CreatePlayer(new Vector3(0.6f, 0f, 0f));
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: true);
            // A skinned part, wider than the body front to back, is cut with the rest.
            var skinned = new GameObject("Пояс").AddComponent<SkinnedMeshRenderer>();
            skinned.transform.SetParent(demon.transform.Find("Модель"), false);
            skinned.transform.localPosition = new Vector3(0f, 1f, 0f);
            skinned.transform.localScale = new Vector3(0.3f, 0.2f, 0.8f);
            var torso = demon.transform.Find("Модель/Тело");
            skinned.sharedMesh = torso.GetComponent<MeshFilter>().sharedMesh;
            skinned.sharedMaterial = torso.GetComponent<Renderer>().sharedMaterial;
            // These bounds are taken before the attack, while every renderer is still enabled and
            // in place; together they are the box the two halves must rebuild.
            var bodyRenderers = demon.GetComponentsInChildren<Renderer>();
            var body = bodyRenderers[0].bounds;
            foreach (var renderer in bodyRenderers)
            {
                body.Encapsulate(renderer.bounds);
            }

            // The normal is up crossed with the horizontal line from player to body centre, so the
            // plane is vertical and contains the attack line. For example, a centre at (0, y, 3)
            // and a player at (0.6, 0, 0) give a line of (-0.6, 0, 3) and a normal along (3, 0,
            // 0.6).
            var normal = Vector3.Cross(Vector3.up, Vector3.ProjectOnPlane(body.center - player.transform.position, Vector3.up)).normalized;
            demon.ReceiveAttack(VerticalFinisher, player.transform);

            // Sorting by the dot with the normal puts the piece on the negative side first, so
            // side 0 pairs with sign -1.
            var pieces = Object.FindObjectsByType<DismemberedSoftBodyJiggle>(FindObjectsSortMode.None)
                .Select(jiggle => jiggle.GetComponent<MeshFilter>())
                .OrderBy(filter => Vector3.Dot(filter.transform.position, normal))
                .ToArray();
            Assert.Equal(2, pieces.Length);
            // Every original renderer, the added skinned part included, must be hidden.
            Assert.All(bodyRenderers, renderer => Assert.False(renderer.enabled));
            Assert.False(demon.IsAlive);

            // This starts as a point and grows to hold every vertex of both halves.
            var union = new Bounds(pieces[0].transform.position, Vector3.zero);
            for (var side = 0; side < 2; side++)
            {
                var piece = pieces[side];
                var sign = side == 0 ? -1f : 1f;
                var mesh = piece.sharedMesh;
                var world = mesh.vertices.Select(piece.transform.TransformPoint).ToArray();
                // The 1e-4 tolerance lets the cap vertices that lie on the plane pass for either
                // half.
                Assert.All(world, vertex => Assert.True(Vector3.Dot(vertex - body.center, normal) * sign >= -1e-4f, $"{piece.name}: {vertex}"));
                foreach (var vertex in world)
                {
                    union.Encapsulate(vertex);
                }

                // The last sub-mesh is the cut face in the cut material: it lies in the plane and
                // every triangle of it faces away from its own half.
                var materials = piece.GetComponent<MeshRenderer>().sharedMaterials;
                Assert.Equal(mesh.subMeshCount, materials.Length);
                Assert.Equal(new Color(0.22f, 0.015f, 0.01f, 1f), materials[materials.Length - 1].color);
                var cap = mesh.GetTriangles(mesh.subMeshCount - 1);
                Assert.NotEmpty(cap);
                Assert.All(cap, index => Assert.Equal(0f, Vector3.Dot(world[index] - body.center, normal), 4));
                // Each triangle's face direction is the cross product of two of its edges.
                // Near-degenerate triangles, with a squared length of 1e-8 or less, are dropped
                // because their direction means nothing.
                var facing = Enumerable.Range(0, cap.Length / 3)
                    .Select(t => Vector3.Cross(world[cap[3 * t + 1]] - world[cap[3 * t]], world[cap[3 * t + 2]] - world[cap[3 * t]]))
                    .Where(face => face.sqrMagnitude > 1e-8f)
                    .ToArray();
                Assert.NotEmpty(facing);
                // For side 0 the face must point along +normal, toward the cut and away from its
                // own half, and the reverse for side 1.
                Assert.All(facing, face => Assert.True(Vector3.Dot(face, normal) * sign < 0f, $"{piece.name}: {face}"));

                // The halves must be moving apart along the normal.
                Assert.True(Vector3.Dot(piece.GetComponent<Rigidbody>().linearVelocity, normal) * sign > 0f);
                Assert.NotNull(piece.GetComponent<DismemberedBodyPartBloodTrail>());
                Assert.NotNull(piece.GetComponent<BoxCollider>());
            }

            // To three decimals the halves together must match the body box exactly, so the cut
            // neither loses nor adds volume.
            Assert.Equal(body.min.x, union.min.x, 3);
            Assert.Equal(body.max.x, union.max.x, 3);
            Assert.Equal(body.min.y, union.min.y, 3);
            Assert.Equal(body.max.y, union.max.y, 3);
            Assert.Equal(body.min.z, union.min.z, 3);
            Assert.Equal(body.max.z, union.max.z, 3);
        }

        [Fact]
        public void PlaneMissingTheEnabledMeshSpawnsNoPiecesAndTheBodyFallsVisible()
        {
            // A hidden head far to the side pulls the cut centre off the body; hidden renderers are
            // not cut, so the whole body lies on one side of the plane.
            var player = FightScene.CreatePlayer(Vector3.zero);
            var demon = FightScene.CreateDemon("Демон", new Vector3(0f, 0f, 3f), withRig: true);
            var bodyRenderer = demon.transform.Find("Модель/Тело").GetComponent<Renderer>();
            var head = demon.transform.Find("Модель/Голова").GetComponent<Renderer>();
            // The head is disabled before it is moved, so it shifts the plane but is not itself
            // cut.
            head.enabled = false;
            head.transform.position += new Vector3(6f, 0f, 0f);

            demon.ReceiveAttack(VerticalFinisher, player.transform);

            Assert.Empty(Object.FindObjectsByType<DismemberedSoftBodyJiggle>(FindObjectsSortMode.None));
            Assert.True(bodyRenderer.enabled);
            Assert.False(demon.IsAlive);
            // No pieces spawn, yet the body keeps its rigidbodies, so it falls whole rather than
            // being cut.
            Assert.NotEmpty(demon.GetComponentsInChildren<Rigidbody>());
        }
    }
}
