/*
 * Pink star that, while alive, falls at twice the vehicle's speed and spins at a random rate of up
 * to 40 degrees per second either way.
 */
using UnityEngine;

public class PinkStar : SpaceEntity
{
    Vector3 movementDir = new Vector3(0, -1, 0);
    float angularSpeed;

    void Start()
    {
        alive = true;
        angularSpeed = Random.Range(-40f, 40f);
    }

    void Update()
    {
        if (alive)
        {
            transform.Translate(movementDir * Time.deltaTime * 2f * game.vehicle.Speed, Space.World);
            transform.Rotate(0, 0, angularSpeed * Time.deltaTime, Space.Self);

            CheckOutOfRange();
        }
    }
}
