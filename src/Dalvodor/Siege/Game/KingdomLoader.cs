/*
 * Loads the shared middle battlefield scene and each player's kingdom scene additively, drives the
 * loading screen's progress bar, and hands each kingdom's asset tracker to the game coordinator.
 * LoadKingdoms starts a coroutine that loads the scenes in a fixed order: build index 5, then the
 * first player's kingdom, then the second. Because of that order, each kingdom scene can be found
 * from the scene count taken before the kingdoms load. Static meshes in each kingdom are regrouped
 * by material and combined for batching. UnloadKingdoms waits for any load in progress and then
 * unloads the three scenes, using the loading and loaded flags it shares with the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalvodor.Protocol;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game
{

    public class KingdomLoader : MonoBehaviour
    {
        /// <summary>
        /// Kept so UnloadKingdoms can unload the exact kingdom scenes loaded here.
        /// </summary>
        Scene firstKingdomScene;
        Scene secondKingdomScene;
        /// <summary>
        /// True while the load coroutine runs; UnloadKingdoms polls it.
        /// </summary>
        bool loadingKingdoms;
        /// <summary>
        /// Set only after both kingdoms are set up; until then unloading does nothing.
        /// </summary>
        bool kingdomsLoaded;

        bool[] playerSceneLoaded = new bool[2];

        public void LoadKingdoms(GameSimulationContext gameSimulationContext)
        {
            loadingKingdoms = true;
            // Returns at once. Progress is reported through LoadingUI and completion through
            // GameCoordinator.KingdomsLoaded.
            StartCoroutine(LoadKingdomsCoroutine(gameSimulationContext));
        }

        IEnumerator LoadKingdomsCoroutine(GameSimulationContext gameSimulationContext)
        {
            // Unscaled time, so a changed time scale does not stretch the minimum five-second
            // screen used for matches.
            float initialLoadStartTime = Time.unscaledTime;

            // no mans land is always at the front there! (5)
            AsyncOperation noMansLoadOperation = SceneManager.LoadSceneAsync(5, LoadSceneMode.Additive);

            // This phase fills the bar from 25% to 50%.
            while(!noMansLoadOperation.isDone)
            {
                // replay no mans land load is a subset of loading kingdoms
                LoadingUI.instance.ShowLoadPercent(.25f + (noMansLoadOperation.progress /4f));
                yield return null;
            }

            // Read after the middle scene has loaded, so the first kingdom lands at this index and
            // the second one right above it.
            int initialSceneCount = SceneManager.sceneCount;

            // 6, teh kingdomz!
            int firstKingdomIndex = (6 + gameSimulationContext.playerProfiles[0].CurrentKingdom);

            // be sure to do this async!!!  This is because we are moving the coroutines into the secondary scene from the
            // initial scene
            AsyncOperation loadFirstSceneOperation = SceneManager.LoadSceneAsync(firstKingdomIndex, LoadSceneMode.Additive);

            while (!loadFirstSceneOperation.isDone)
            {
                // This phase fills the bar from 50% to 75%.
                LoadingUI.instance.ShowLoadPercent(.50f + (loadFirstSceneOperation.progress / 4f));
                yield return null;
            }

            // unityy bug here.  returns 0 even when you know there is another one loaded higher up in scene count
            // work around by getting the current scene count before loading the new one
            firstKingdomScene = SceneManager.GetSceneAt(initialSceneCount);

            // Scans the root objects for the tracker. Side 0 supplies the red-side ground blend,
            // takes slot 0 in the coordinator and is initialized as side 0.
            playerSceneLoaded[0] = true;
            foreach (GameObject rootObject in firstKingdomScene.GetRootGameObjects())
            {
                var assetTracker = rootObject.GetComponent<KingdomAssetTracker>();
                if (null != assetTracker)
                {
                    // set the NML grouond blend from the first kingdom
                    if (NoMansLandVisualizer.instance != null)
                    {
                        NoMansLandVisualizer.instance.SetRedSideBlend(assetTracker.groundBlendTexture);
                    }

                    GameCoordinator.instance.kingdomAssetTrackers[0] = assetTracker;

                    assetTracker.Initialize( 0 );

                    ApplyStaticBatching(assetTracker.staticMeshes);
                }
            }

            // give the simulation a chance to advance frames
            yield return null;

            int secondKingdomIndex = (6 + gameSimulationContext.playerProfiles[1].CurrentKingdom);
            AsyncOperation loadSecondSceneOperation = SceneManager.LoadSceneAsync(secondKingdomIndex, LoadSceneMode.Additive);

            var localCoordinator = GameCoordinator.instance as LocalGameCoordinator;
            var trainerCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
            var replayCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
            // Only a live match, where the coordinator is none of the local, trainer or replay
            // kinds, takes the held-back activation path below.
            if (localCoordinator == null && trainerCoordinator == null && replayCoordinator == null)
            {
                // def in a match
                // if playing a match, do the normal auto show/hide of the kingdom load screen
                loadSecondSceneOperation.allowSceneActivation = false;

                // Unity stops async progress at 0.9 while activation is held back. This loop
                // therefore waits until the scene is ready and at least 5 seconds have passed
                // since loading began, whichever comes later.
                while (
                    loadSecondSceneOperation.progress < 0.9f ||
                    Time.unscaledTime < initialLoadStartTime + 5f
                )
                {
                    LoadingUI.instance.ShowLoadPercent(.75f + (loadSecondSceneOperation.progress / 4f));
                    yield return null;
                }

                LoadingUI.instance.ShowLoadPercent(1f);

                // The second kingdom is only activated after the gate animation reports that its
                // delay is finished.
                LoadingUI.instance.StartGateClosingAnimation();
                while (!LoadingUI.instance.loadingDelayFinished)
                {
                    yield return null;
                }
            }
            else
            {
                // in a replay or training!  let the user hide it

                // block on the second kingdom load
                while (loadSecondSceneOperation.progress < 1f)
                {
                    // Activation was never held back on this path, so progress runs to 1 and the
                    // bar spans 50% to 100%.
                    LoadingUI.instance.ShowLoadPercent(.5f + (loadSecondSceneOperation.progress / 2f));
                    yield return null;
                }

                LoadingUI.instance.EndGameGatesClosing();
            }

            // Releases the held-back activation; on the other path it is already allowed.
            loadSecondSceneOperation.allowSceneActivation = true;
            
            while (loadSecondSceneOperation.progress < 1f)
            {
                yield return null;
            }

            

            // The second kingdom is the scene right after the first.
            secondKingdomScene = SceneManager.GetSceneAt(initialSceneCount + 1);

            // Side 1 supplies the blue-side ground blend and fills coordinator slot 1.
            playerSceneLoaded[1] = true;
            foreach (GameObject rootObject in secondKingdomScene.GetRootGameObjects())
            {
                var assetTracker = rootObject.GetComponent<KingdomAssetTracker>();

                if (null != assetTracker )
                {

                    if (NoMansLandVisualizer.instance != null)
                    {
                        NoMansLandVisualizer.instance.SetBlueSideBlend(assetTracker.groundBlendTexture);
                    }

                    GameCoordinator.instance.kingdomAssetTrackers[1] = assetTracker;

                    assetTracker.Initialize( 1 );

                    ApplyStaticBatching(assetTracker.staticMeshes);
                }
            }


            // The coordinator and the loading screen are told only after both trackers are
            // initialized.
            GameCoordinator.instance.KingdomsLoaded();

            LoadingUI.instance.DoneInitialLoad();

            loadingKingdoms = false;
            kingdomsLoaded = true;
        }
        /// <summary>
        /// Moves every active MeshRenderer under staticMeshes into a new child object per shared
        /// material name, then combines each group for static batching. Renderers keep their world
        /// position when reparented. Inactive renderers stay where they are and are not combined.
        /// </summary>
        public void ApplyStaticBatching(Transform staticMeshes)
        {
            Dictionary<string, GameObject> staticBatchingBuckets = new Dictionary<string, GameObject>();
            MeshRenderer[] staticMeshRenderers = staticMeshes.GetComponentsInChildren<MeshRenderer>();
            foreach (var mr in staticMeshRenderers)
            {
                if (!mr.gameObject.activeInHierarchy)
                    continue;

                string materialName = mr.sharedMaterial.name;

                if (!staticBatchingBuckets.ContainsKey(materialName))
                {
                    // create new bucket for material name
                    GameObject bucket = new GameObject();
                    bucket.transform.SetParent(staticMeshes);
                    bucket.transform.localPosition = Vector3.zero;
                    bucket.name = "MeshCombine -- " + materialName;
                    staticBatchingBuckets.Add(materialName, bucket);
                }

                GameObject targetBucket = staticBatchingBuckets[materialName];
                mr.transform.SetParent(targetBucket.transform, true);
            }

            foreach (var bucket in staticBatchingBuckets.Values)
            {
                StaticBatchingUtility.Combine(bucket);
            }
        }

        /// <summary>
        /// Coroutine for the caller to run. It first waits out any load in progress, then unloads
        /// the middle scene and both kingdoms one after another, waiting for each. If no load has
        /// completed, it does nothing.
        /// </summary>
        public IEnumerator UnloadKingdoms()
        {
            while (loadingKingdoms)
            {
                yield return null;
            }

            if (kingdomsLoaded)
            {
                yield return SceneManager.UnloadSceneAsync(5);

                yield return SceneManager.UnloadSceneAsync(firstKingdomScene);

                yield return SceneManager.UnloadSceneAsync(secondKingdomScene);
            }
        }
    }
}
