/*
 * Alien that falls down the screen, can steer sideways toward the vehicle, and sways by
 * oscillating its z rotation. Start draws its random speed and sway once. Each Update moves it
 * scaled by the vehicle's Speed, so it halts when the vehicle does.
 */
using UnityEngine;

public class Alien : SpaceEntity
{
    Vector3 movementDir = new Vector3(0, -1, 0);
    float rotationAmoumt;
    float rotationSpeed;
    float alienSpeed;

    public bool chasesRicky = true;
	
	void Start()
    {
        alive = true;
        rotationAmoumt = Random.Range(20f, 30f);
        if (Random.value < 0.5f)
            rotationAmoumt *= -1;
        rotationSpeed = Random.Range(1f, 1.5f);
        alienSpeed = Random.Range(2f, 4f);
    }

    void Update()
    {
        // Alien drifts towards ship's x position
        if (chasesRicky)
        {
            Vector3 v = game.vehicle.transform.position;
            Vector3 diff = (transform.position - v).normalized;

            // Only x follows the vehicle, at half the normalized offset, so the sideways drift
            // stays smaller than the downward speed.
            movementDir = new Vector3(-diff.x*0.5f, movementDir.y, movementDir.z);
        }
        else movementDir = new Vector3(0, -1, 0);

        // Alien moves down
        transform.Translate(movementDir * Time.deltaTime * alienSpeed  * game.vehicle.Speed, Space.World);

        // Use rotation to "waft"
        transform.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(Time.timeSinceLevelLoad * rotationSpeed) * rotationAmoumt);
        CheckOutOfRange();
    }
}
