/*
 * Comet that falls at five times the vehicle's speed and plays a flyby sound as it passes below
 * the vehicle.
 */
using UnityEngine;

public class Comet : SpaceEntity
{
    Vector3 movementDir = new Vector3(0, -1, 0);
    bool passedBy;

    private void Start()
    {
        alive = true;
    }

    private void Update()
    {
        if (alive)
        {
            transform.Translate(movementDir * Time.deltaTime * 5f * game.vehicle.Speed, Space.World);

            // The flag limits the flyby sound to the first frame past the vehicle.
            if (!passedBy)
            {
                if (transform.position.y < game.vehicle.transform.position.y)
                {
                    passedBy = true;
                    game.PlaySound("CometFlyby");
                }
            }
            
            CheckOutOfRange();
        }
    }
}
