/*
 * Kinds of entity container; each container class reports its own kind through ConatinerType.
 */
namespace GameObjects.EntityStorage
{
    public enum ConatinerTypes
    {
        Value,
        Reference,
        CollectionReference,
        CollectionValue
    }
}
