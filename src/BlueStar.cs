/*
 * Blue star that, while alive, falls at three times the vehicle's speed and is removed once it is
 * below the screen.
 */
using UnityEngine;

public class BlueStar : SpaceEntity
{
    Vector3 movementDir = new Vector3(0, -1, 0);
    float angularSpeed;

    private void Start()
    {
        alive = true;
        angularSpeed = Random.Range(-40f, 40f);
    }

    private void Update()
    {
        if (alive)
        {
            transform.Translate(movementDir * Time.deltaTime * 3f * game.vehicle.Speed, Space.World);

            CheckOutOfRange();
        }
    }
}
