/*
 * Plain mutable record holding two integer IDs and a distance, with no behaviour.
 */
namespace Upgrade.Services
{
    class Hunter
    {
        public int ParentID;
        public int VillageID;
        public double Distance;
    }
}
