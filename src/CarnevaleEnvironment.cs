/*
 * Scrolls three building blocks along negative z at the vehicle's speed and recycles them, so a
 * short row of prefabs reads as an endless street. Start builds the blocks under the holder, two
 * units apart; Update shifts all of them each frame and moves the front one behind the back one
 * once it passes z of -3.
 */
using UnityEngine;

public class CarnevaleEnvironment : MonoBehaviour
{
    public CarnevaleGame game;
    public GameObject buildingBlockHolderGO;
    public GameObject buildingBlockPrefab;
    GameObject[] buildingBlocks;

    const int numBlocks = 3;

    int frontIndex;
    int backIndex;

    // Use this for initialization
    void Start()
    {
        buildingBlocks = new GameObject[numBlocks];
        Utility.DestroyAllChildren(buildingBlockHolderGO.transform);
        for (int i = 0; i < numBlocks; i++)
        {
            buildingBlocks[i] = Instantiate(buildingBlockPrefab) as GameObject;
            buildingBlocks[i].transform.parent = buildingBlockHolderGO.transform;
            buildingBlocks[i].transform.localScale = Vector3.one;
            // Blocks start at local z 0, 2 and 4 for i = 0, 1, 2.
            buildingBlocks[i].transform.localPosition = Vector3.zero + new Vector3(0f, 0f, i * 2.0f);
        }

        frontIndex = 0;
        backIndex = numBlocks - 1;
    }

    // Update is called once per frame
    void Update()
    {
        float moveZ = Time.deltaTime * game.vehicle.Speed;

        Vector3 movement = new Vector3(0f, 0f, -moveZ);

        for (int i = 0; i < numBlocks; i++)
        {
            buildingBlocks[i].transform.position += movement;
        }

        // Example: block 0 passes -3 and jumps to block 2's z plus 2. Block 0 becomes the back
        // block and block 1 the front one, and the index wraps to 0 after the last block.
        if (buildingBlocks[frontIndex].transform.localPosition.z < -3f)
        {
            buildingBlocks[frontIndex].transform.localPosition = buildingBlocks[backIndex].transform.localPosition + new Vector3(0f, 0f, 2);
            backIndex = frontIndex;
            frontIndex++;

            if (frontIndex == numBlocks)
                frontIndex = 0;

        }
    }
}
