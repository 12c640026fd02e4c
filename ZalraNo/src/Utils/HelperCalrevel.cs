/*
 * Static string checks on device serial numbers and model names. IsPortable first passes the model
 * through MapCAModelToModel, so the portable list matches mapped names as well as the names
 * themselves.
 */
using System;


namespace ZalraNo.Utils {
    public static class HelperCalrevel {

        /// <summary>
        /// True only for a 10-character serial starting with "1058" or "050801"; for example,
        /// "1058000001" passes but the 9-character "105800001" fails. A null serial throws when its
        /// Length is read.
        /// </summary>
        public static bool IsProbablyCalrevelDevice(string serial) {
            if (serial.Length == 10) {
                if (serial.StartsWith("1058") || serial.StartsWith("050801")) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A case-sensitive prefix test, so "map610" does not match.
        /// </summary>
        public static bool IsCaModel(string model) {
            return model.StartsWith("MAP");
        }

        /// <summary>
        /// The name is mapped first, so "MAP650-NI" becomes "PQ123" and counts as portable.
        /// </summary>
        public static bool IsPortable(string model) {
            model = MapCAModelToModel(model);

            if (model.Equals("EQC") || model.Equals("PQSmart") || model.StartsWith("SPQ") || model.StartsWith("SVQ") || model.Equals("PQ143") || model.Equals("PQ123")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every comparison upper-cases the input except the last one, which needs an exact match;
        /// for example, "map620" gives "PQ120". Names that match no entry are returned unchanged.
        /// </summary>
        public static string MapCAModelToModel(string modelName) {
            if (modelName.ToUpper().Equals("MAP610")) {
                return "VQ100";
            } else if (modelName.ToUpper().Equals("MAP612") || modelName.ToUpper().Equals("MAP610-200")) {
                return "VQ120";
            } else if (modelName.ToUpper().Equals("MAP614") || modelName.ToUpper().Equals("MAP610-300")) {
                return "VQ140";
            } else if (modelName.ToUpper().Equals("MAP620")) {
                return "PQ120";
            } else if (modelName.ToUpper().Equals("MAP640")) {
                return "PQ140";
            } else if (modelName.ToUpper().Equals("MAP612-NI")) {
                return "SVQf";
            } else if (modelName.ToUpper().Equals("MAP612-NIX")) {
                return "SVQx";
            } else if (modelName.ToUpper().Equals("MAP620-NI")) {
                return "SPQf";
            } else if (modelName.ToUpper().Equals("MAP620-NIX")) {
                return "SPQx";
            } else if (modelName.ToUpper().Equals("PQA1")) {
                return "SPQfx";
            } else if (modelName.ToUpper().Equals("MAP650-NI")) {
                return "PQ123";
            } else if (modelName.ToUpper().Equals("MAP670-NI")) {
                return "PQ143";
            } else if (modelName.ToUpper().Equals("MAP607")) {
                return "PQSmart";
            } else if (modelName.Equals("MAPCompact")) {
                return "SC";
            }


            return modelName;
        }
    }
}
