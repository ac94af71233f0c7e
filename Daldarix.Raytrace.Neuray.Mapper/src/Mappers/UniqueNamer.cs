/*
 * Appends a per-instance counter, starting at 1, after ASCII-normalising the name; non-ASCII
 * characters become '?' and then '_', as dots do.
 */
using System.Text;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class UniqueNamer : IUniqueNamer
    {
        int uniqueid = 1;

        public string MakeUnique(string name)
        {
            return Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(name)).Replace('.','_').Replace('?','_') +  "_" + uniqueid++;
        }
    }
}
