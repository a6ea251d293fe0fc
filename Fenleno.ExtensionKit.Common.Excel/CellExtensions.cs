/*
 * Reads typed values from Aspose.Cells cells without letting read errors escape: each Try getter
 * returns null for a null cell, and if reading the typed property throws, it logs a warning and
 * returns null. Callers therefore cannot tell a missing cell from an unreadable value.
 * CreateSearchQuery builds an M-Files search builder. Each supplied property condition adds its
 * own conditions to that builder.
 */
using Aspose.Cells;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;

namespace Fenleno.ExtensionKit.Common.Excel
{
    public static class CellExtensions
    {
        /// <summary>
        /// A null cell skips the if and reaches the final return null, so the result matches the
        /// other getters, which return early.
        /// </summary>
        public static string TryGetStringValue(this Cell cell)
        {
            try
            {
                if (cell != null)
                    return cell.StringValue;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting string value from cell {Cell}", cell?.Name);
            }

            return null;
        }

        public static int? TryGetIntValue(this Cell cell)
        {
            try
            {
                if (cell == null)
                    return null;
                // If the stored value cannot be read as an int, the exception goes to the catch
                // and the caller gets null, the same as for a null cell.
                return cell.IntValue;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting int value from cell {Cell}", cell?.Name);
            }

            return null;
        }

        public static float? TryGetFloatValue(this Cell cell)
        {
            try
            {
                if (cell == null)
                    return null;
                return cell.FloatValue;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting float value from cell {Cell}", cell?.Name);
            }

            return null;
        }

        public static double? TryGetDoubleValue(this Cell cell)
        {
            try
            {
                if (cell == null)
                    return null;
                return cell.DoubleValue;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting double value from cell {Cell}", cell?.Name);
            }

            return null;
        }

        public static bool? TryGetBoolValue(this Cell cell)
        {
            try
            {
                if (cell == null)
                    return null;
                return cell.BoolValue;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting bool value from cell {Cell}", cell?.Name);
            }

            return null;
        }

        public static DateTime? TryGetDateTimeValue(this Cell cell)
        {
            try
            {
                if (cell == null)
                    return null;
                return cell.DateTimeValue;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting datetime value from cell {Cell}", cell?.Name);
            }

            return null;
        }

        public static MFSearchBuilder CreateSearchQuery(this Cell cell, Vault vault, IEnumerable<PropertyCondition> conditions)
        {
            // Any missing argument gives null instead of an empty builder, so callers must check
            // the result before using it.
            if (vault == null || cell == null || conditions == null)
                return null;
            var builder = new MFSearchBuilder(vault);
            foreach (var condition in conditions ?? new PropertyCondition[0])
            {
                // Null entries are skipped, and the others append to builder.Conditions in
                // enumeration order, so an empty sequence returns a builder with no conditions.
                condition?.AddToSearchConditions(builder.Conditions, vault);
            }

            // Only the builder is returned and no search is run here.
            return builder;
        }
    }
}
