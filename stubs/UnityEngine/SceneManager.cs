// Stand-in for the Unity engine: SceneManager and Scene, loading the set-ups registered with the Host. Not Unity's code; written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string _name;
        readonly int _buildIndex;

        internal Scene(string name, int buildIndex)
        {
            _name = name;
            _buildIndex = buildIndex;
        }

        public string name => _name;

        public int buildIndex => _buildIndex;

        // The scene's top-level objects, inactive ones included; prefabs and objects kept across loads are not in it.
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Host.Objects)
            {
                if (go._destroyed || go._isPrefab || go._transform._parent is not null) continue;
                if ((go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave) continue;
                roots.Add(go);
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        // Takes effect at the end of the frame when called from a script, at once otherwise.
        public static void LoadScene(string sceneName) => Host.RequestSceneLoad(sceneName);

        public static void LoadScene(int sceneBuildIndex) => Host.RequestSceneLoad(Host.SceneName(sceneBuildIndex));

        public static Scene GetActiveScene() => new Scene(Host.ActiveScene, Host.SceneIndex(Host.ActiveScene));
    }
}
