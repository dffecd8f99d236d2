/*
 * Checks that an InsectsBehaviour on a hive keeps as many children, made from its prefab, as Count
 * asks for. After 60 steps each one must sit off the hive's centre but within three units of it.
 * Lowering Count must then shrink the set within two steps.
 */
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    public class AmbientTests
    {
        [Fact]
        public void BeesSpawnUnderTheHiveAndFlyAbout()
        {
            FrameLoop.Reset();
            GameObject prefab = new GameObject("bee");
            GameObject hive = new GameObject("hive");
            hive.transform.position = new Vector3(5f, 1f, 0f);
            // The hive stays inactive while the behaviour is added and set up, so under Unity's
            // rules its Awake and OnEnable run only at SetActive(true), with Prefab, Count and
            // Radius already set.
            hive.SetActive(false);
            InsectsBehaviour bees = hive.AddComponent<InsectsBehaviour>();
            bees.Prefab = prefab;
            bees.Count = 4;
            bees.Radius = 1f;
            hive.SetActive(true);

            for (int i = 0; i < 60; i++)
            {
                FrameLoop.Step();
            }

            Assert.Equal(4, hive.transform.childCount);
            foreach (Transform bee in hive.transform)
            {
                Assert.NotEqual(Vector3.zero, bee.localPosition);
                Assert.InRange(Vector3.Distance(bee.position, hive.transform.position), 0.01f, 3f);
            }

            // Count is changed on a running behaviour, so the two bees above the new count must be
            // removed without reactivating the hive.
            bees.Count = 2;
            FrameLoop.Step();
            FrameLoop.Step();
            Assert.Equal(2, hive.transform.childCount);
        }
    }
}
