/*
 * Flattens an element's parameters into a case-insensitive dictionary from name to text. Each
 * parameter that has a value is keyed by its definition name, or by P_ plus its id when it has no
 * definition. It is skipped if that key is in the fixed blacklist or in the caller's avoid set.
 * Values are written as invariant-culture text: strings as they are, integers plainly, lengths,
 * areas, volumes and angles converted from internal units to millimeters, square meters, cubic
 * meters and degrees, and element ids as the referenced element's name.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ConverterRevitSupport
{
    internal static class ParameterValueReader
    {
        static HashSet<string> blacklistedKeys = new HashSet<string> 
        { 
            "Export to IFC", "IfcGUID", "Work Plane",
        };

        public static Dictionary<string, string> ExtractParameters(Element e,
            HashSet<string>? keysToAvoid = null)
        {
            // Keys compare ignoring case, so two parameters whose names differ only in case share
            // one entry and the later one wins.
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            ExtractParameters(dict, e.Parameters, keysToAvoid);
            return dict;
        }

        private static void ExtractParameters(Dictionary<string, string> dict, 
            ParameterSet parameters, 
            HashSet<string>? keysToAvoid = null, 
            string prefix = "")
        {
            foreach (Parameter param in parameters)
            {
                if (param == null) continue;
                if (!param.HasValue) continue;
                
                // The public entry point passes no prefix, so keys there are plain parameter
                // names.
                var pKey = prefix + (param.Definition?.Name ?? $"P_{param.Id.Value}");

                // Both checks run against the full prefixed key.
                if (blacklistedKeys.Contains(pKey)) continue;
                if (keysToAvoid != null && keysToAvoid.Contains(pKey)) continue;

                string txt;
                switch (param.StorageType)
                {
                    case StorageType.String:
                        txt = param.AsString();
                        // Null, empty or whitespace-only strings are left out rather than stored
                        // blank.
                        if (string.IsNullOrWhiteSpace(txt)) continue;
                        dict[pKey] = txt;
                        break;

                    case StorageType.Integer:
                        dict[pKey] = param.AsInteger().ToString(CultureInfo.InvariantCulture);
                        break;
                    
                    case StorageType.Double:
                        double number = param.AsDouble();
                        
                        var unitType = param.Definition?.GetDataType();
                        if (unitType == SpecTypeId.Length)
                        {
                            number = UnitUtils.ConvertFromInternalUnits(number, UnitTypeId.Millimeters);
                        }
                        else if (unitType == SpecTypeId.Area)
                        {
                            number = UnitUtils.ConvertFromInternalUnits(number, UnitTypeId.SquareMeters);
                        }
                        else if (unitType == SpecTypeId.Volume)
                        {
                            number = UnitUtils.ConvertFromInternalUnits(number, UnitTypeId.CubicMeters);
                        }
                        else if (unitType == SpecTypeId.Angle)
                        {
                            number = UnitUtils.ConvertFromInternalUnits(number, UnitTypeId.Degrees);
                        }

                        // Prints at most four decimals with trailing zeros dropped: a length of 1
                        // internal foot becomes 304.8; doubles of any other spec type print
                        // unconverted, in internal units.
                        dict[pKey] = number.ToString("0.####", CultureInfo.InvariantCulture);
                        
                        break;

                    case StorageType.ElementId:
                        var id = param.AsElementId();
                        // Unset references are skipped entirely.
                        if (id == ElementId.InvalidElementId) continue;
                        var doc = param.Element?.Document;
                        if (doc != null)
                        {
                            var referencedEl = doc.GetElement(id);
                            // Falls back to the numeric id when the referenced element isn't found
                            // or its name is null.
                            dict[pKey] = referencedEl?.Name ?? id.Value.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            dict[pKey] = id.Value.ToString(CultureInfo.InvariantCulture);
                        }
                        break;

                    default:
                        // Any other storage type, such as None, adds no entry.
                        continue;
                }
            }
        }
    }
}
