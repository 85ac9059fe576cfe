/*
 * Five mood levels with explicit values from 0 to 4.
 */
namespace 猫娘
{
    public enum CatMood
    {
        Strange = 0,
        Normal  = 1,
        Happy   = 2,
        Suki    = 3,
        Love    = 4,
    }
}
