// Stand-in for UnityEngine.SceneManagement (Unity engine): one scene, always loaded; moving objects changes nothing.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene("Main", 0);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
        }
    }

    public struct Scene
    {
        public string name { get; }
        public int buildIndex { get; }

        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public bool IsValid() => name != null;
    }
}
