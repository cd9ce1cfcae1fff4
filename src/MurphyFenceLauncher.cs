using UnityEngine;

/// <summary>
/// The MurphyFence launcher.
/// </summary>
public class MurphyFenceLauncher : MonoBehaviour
{
    public GameObject gameScenePrefab;
    public MurphyFenceGameScene.PageMode pageMode = MurphyFenceGameScene.PageMode.Portrait;

    // Use this for initialization
    void Start()
    {
        // Instantiate the game scene
        GameObject gameSceneGO = Instantiate(gameScenePrefab);
        gameSceneGO.transform.parent = transform;
        gameSceneGO.transform.localScale = Vector3.one;
        gameSceneGO.transform.localPosition = Vector3.zero;
        // The scene is turned 180 degrees about Y under the launcher's object.
        gameSceneGO.transform.localRotation = Quaternion.Euler(0.0f, -180.0f, 0.0f);

        // Set the page mode and let everything else set itself up
        MurphyFenceGameScene gameScene = gameSceneGO.GetComponent<MurphyFenceGameScene>();
        // This is set right after instantiation, before the scene's Start runs on a later frame,
        // so PageCode and TextureWeight use this mode.
        gameScene.pageMode = pageMode;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
