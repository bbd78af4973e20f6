/*
 * Holds a fixed table of 27 administrative areas, each an abbreviation and name pair. The static
 * constructor builds the table once, before the first use of the class. Callers can list the areas
 * or turn a full name into its abbreviation. The lookup is a linear scan of that shared list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.Shared
{
    public class LocationInfoHelper
    {
        /// <summary>
        /// Shared by every caller and filled only by the static constructor below; nothing shown
        /// changes it afterwards.
        /// </summary>
        static List<AdministrativeAreaInfo> administrativeAreas;

        static LocationInfoHelper()
        {
            administrativeAreas = new List<AdministrativeAreaInfo>();
            administrativeAreas.Add(new AdministrativeAreaInfo("AC", "Acre"));
            administrativeAreas.Add(new AdministrativeAreaInfo("AL", "Alagoas"));
            administrativeAreas.Add(new AdministrativeAreaInfo("AP", "Amapá"));
            administrativeAreas.Add(new AdministrativeAreaInfo("AM", "Amazonas"));
            administrativeAreas.Add(new AdministrativeAreaInfo("BA", "Bahia"));
            administrativeAreas.Add(new AdministrativeAreaInfo("CE", "Ceará"));
            administrativeAreas.Add(new AdministrativeAreaInfo("DF", "Distrito Federal"));
            administrativeAreas.Add(new AdministrativeAreaInfo("ES", "Espírito Santo"));
            administrativeAreas.Add(new AdministrativeAreaInfo("GO", "Goiás"));
            administrativeAreas.Add(new AdministrativeAreaInfo("MA", "Maranhão"));
            administrativeAreas.Add(new AdministrativeAreaInfo("MT", "Mato Grosso"));
            administrativeAreas.Add(new AdministrativeAreaInfo("MS", "Mato Grosso do Sul"));
            administrativeAreas.Add(new AdministrativeAreaInfo("MG", "Minas Gerais"));
            administrativeAreas.Add(new AdministrativeAreaInfo("PA", "Pará"));
            administrativeAreas.Add(new AdministrativeAreaInfo("PB", "Paraíba"));
            administrativeAreas.Add(new AdministrativeAreaInfo("PR", "Paraná"));
            administrativeAreas.Add(new AdministrativeAreaInfo("PE", "Pernambuco"));
            administrativeAreas.Add(new AdministrativeAreaInfo("PI", "Piauí"));
            administrativeAreas.Add(new AdministrativeAreaInfo("RJ", "Rio de Janeiro"));
            administrativeAreas.Add(new AdministrativeAreaInfo("RN", "Rio Grande do Norte"));
            administrativeAreas.Add(new AdministrativeAreaInfo("RS", "Rio Grande do Sul"));
            administrativeAreas.Add(new AdministrativeAreaInfo("RO", "Rondônia"));
            administrativeAreas.Add(new AdministrativeAreaInfo("RR", "Roraima"));
            administrativeAreas.Add(new AdministrativeAreaInfo("SC", "Santa Catarina"));
            administrativeAreas.Add(new AdministrativeAreaInfo("SP", "São Paulo"));
            administrativeAreas.Add(new AdministrativeAreaInfo("SE", "Sergipe"));
            administrativeAreas.Add(new AdministrativeAreaInfo("TO", "Tocantins"));
        }

        /// <summary>
        /// Exposes the list itself as IEnumerable, in the order the constructor added it.
        /// </summary>
        public static IEnumerable<AdministrativeAreaInfo> AdministrativeAreas => administrativeAreas;

        /// <summary>
        /// Matching is exact, case-sensitive string equality, so "São Paulo" returns "SP" while
        /// "sao paulo" returns "sao paulo" unchanged; a null name matches no entry and comes back
        /// as null.
        /// </summary>
        public static string GetAdministrativeAreaAbbreviation(string name)
        {
            var administrativeArea = administrativeAreas.Where(a => a.Name == name).FirstOrDefault();
            // Unknown names pass through unchanged, so callers may get a full name rather than a
            // two-letter code.
            if(administrativeArea == null)
            {
                return name;
            }

            return administrativeArea.Abbreviation;
        }
    }

    /// <summary>
    /// Setters are internal, so only code in this assembly can change an entry after it is built.
    /// </summary>
    public class AdministrativeAreaInfo
    {
        public string Name { get; internal set; }

        public string Abbreviation { get; internal set; }

        public AdministrativeAreaInfo(string abbreviation, string name)
        {
            Abbreviation = abbreviation;
            Name = name;
        }
    }
}
