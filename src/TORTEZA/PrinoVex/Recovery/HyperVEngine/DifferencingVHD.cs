/*
 * Empty HelperBaseClass subclass; building one only runs the base class's parameterless setup.
 */
namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    class DifferencingVHD : HelperBaseClass
    {
        public DifferencingVHD()
        {

        }
    }
  
}
