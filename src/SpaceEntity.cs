/*
 * Destroys any space entity whose y position drops below -7.
 */
using UnityEngine;

public class SpaceEntity : Entity
{
    protected override void CheckOutOfRange()
    {
        if(transform.position.y < -7f)
        {
            Destroy(gameObject);
        }
    }
}
