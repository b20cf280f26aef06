// Stand-in for the maker's mod interfaces (the namespace the scripts import): the interfaces they implement.
namespace ModWobblyLife
{
    public interface IModGrabbable
    {
        bool IsGrabbable();
    }

    // Its members are not seen in the scripts; they implement it with no call through it.
    public interface IModExplode
    {
    }
}
