/*
 * Declares an internal class that has no fields, methods or behavior.
 */
namespace Life_After_Death_Windows_Client.Effects
{
    class AoEDamageEffect
    {
    }
}
