/*
 * Asteroid that falls at 2.5 times a random 0.75–1 share of the vehicle's speed, while spinning at
 * a random rate of up to 90 degrees per second either way.
 */
using UnityEngine;

public class Asteroid : SpaceEntity
{
    private Vector3 movementDir = new Vector3(0, -1, 0);
    private float angularSpeed;
    private float ownSpeedFactor;

    private void Start()
    {
        angularSpeed = Random.Range(-90f, 90f);
        ownSpeedFactor = Random.Range(0.75f, 1.0f);
    }

    private void Update()
    {
        // Asteroid moves down
        transform.Translate(movementDir * Time.deltaTime * 2.5f * ownSpeedFactor * game.vehicle.Speed, Space.World);
        transform.Rotate(0, 0, angularSpeed * Time.deltaTime, Space.Self);

        CheckOutOfRange();
    }
}
