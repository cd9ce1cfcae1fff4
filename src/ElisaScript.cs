/*
 * Spins every object in the elisa array about its Y axis at 1000 degrees per second, and holding
 * keys changes that speed.
 */
using UnityEngine;

public class ElisaScript : MonoBehaviour
{
    public GameObject[] elisa;

    float currentYRotation;

    float rotationSpeed = 1000f;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.I))
        {
            rotationSpeed += 500f;
        }

        if (Input.GetKeyUp(KeyCode.I))
        {
            rotationSpeed -= 500f;
        }

        if (Input.GetKeyDown(KeyCode.K))
        {
            rotationSpeed -= 200f;
        }

        if (Input.GetKeyUp(KeyCode.K))
        {
            rotationSpeed += 200f;
        }


        currentYRotation += Time.deltaTime * rotationSpeed;

        for (int i = 0; i < elisa.Length; i++)
        {
            // X stays fixed at 270 degrees while the accumulated Y angle turns.
            elisa[i].transform.rotation = Quaternion.Euler(new Vector3(270f, currentYRotation, transform.rotation.z));
        }
    }
}
