namespace Life_After_Death_Windows_Client
{
     /// <summary>
     /// An interface that can be used to mark an object as collidable.
     /// Game-specific requirements for collision detection are not implemented.
     /// </summary>
     public interface ICollidable
     {
          /// <summary>
          /// Checks whether or not a collision happened between the bounding
          /// box of the current instance and the target object.
          /// </summary>
          /// <param name="target">The object to check our current bounds against</param>
          /// <returns>True if a collision occurred</returns>
          bool CheckCollision(ICollidable target);
          
          /// <summary>
          /// Called when a collision is detected with some other object.
          /// other is the object that the current object has collided with
          /// </summary>
          void OnCollision(ICollidable other);

          /// <summary>
          /// Returns the bounding box of this object
          /// </summary>
          Microsoft.Xna.Framework.Rectangle GetBoundingBox();
     }
}
