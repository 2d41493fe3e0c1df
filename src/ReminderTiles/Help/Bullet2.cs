/*
 * A Bullet variant that passes a fixed 40 to its base constructor.
 */
namespace ReminderTiles.Help
{
    public class Bullet2 : Bullet
    {
        public Bullet2()
            : base(40)
        {
        }
    }
}
