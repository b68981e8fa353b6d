namespace Life_After_Death_Windows_Client
{
     /// <summary>
     /// An interface that can be used to mark an object as drawable.
     /// </summary>
     interface Drawable
     {
          /// <summary>
          /// Takes no arguments, so each implementer must already hold whatever it needs to draw.
          /// </summary>
          void Draw();
     }
}
