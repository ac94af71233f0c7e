/*
 * Makes renderer names: non-ASCII characters become '?' through the ASCII round trip, '.' and '?'
 * become '_', and then '_' and a per-instance counter starting at 1 are appended, so "a.b" gives
 * "a_b_1" and then "a_b_2".
 */
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
   public class UniqueNamer : IUniqueNamer
   {
      #region IUniqueNamer Interface Members

      public string MakeUnique(string name)
      {
         string prefix = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(name)).Replace('.', '_').Replace('?', '_');
         string sep = "_";

         return prefix + sep + uniqueid++;
      }

      int uniqueid = 1;
      #endregion
   }
}
