/*
 * Declares the IFeature contract, whose profile hooks do nothing by default. A static table maps
 * Nanoleaf model names to a product ID, a shape type and audio-reactive support. Name lookups trim
 * the input, ignore case and pick the longest table key that the name starts with, so suffixed
 * model strings still resolve. Lookups by product ID scan the table and return the first entry
 * with that ID. Blank or unknown input yields 0, an empty string, Unknown or false, depending on
 * the method.
 */
using System;
using System.Collections.Generic;

namespace QECommon.Feature
{
    public interface IFeature
    {
        bool Register();

        void Unregister();

        #region IFeature
        /// <summary>
        /// A default interface implementation, so implementers override it only when they need to
        /// react to profile start or stop.
        /// </summary>
        void OnProfileStarted()
        {

        }

        void OnProfileStopped()
        {

        }
        #endregion
    }
    /// <summary>
    /// Maps nanoleaf light panel model names to product IDs and shape types.
    /// </summary>
    public static class NanoleafModelPidMap
    {
        /// <summary>
        /// The ignore-case comparer applies to direct key lookups; TryGetModelDefinition does its
        /// own case-insensitive prefix scan over the entries instead.
        /// </summary>
        private static readonly Dictionary<string, ModelDefinition> s_ModelDefinitions = new(StringComparer.OrdinalIgnoreCase)
        {
            ["NL42"] = new ModelDefinition(ProductId: 2, ShapeType: NanoleafShapeType.Shape, SupportsAudioReactive: true),
            ["NL47"] = new ModelDefinition(ProductId: 3, ShapeType: NanoleafShapeType.Shape, SupportsAudioReactive: true),
            ["NL48"] = new ModelDefinition(ProductId: 4, ShapeType: NanoleafShapeType.Shape, SupportsAudioReactive: true),
            ["NL59"] = new ModelDefinition(ProductId: 9, ShapeType: NanoleafShapeType.Line, SupportsAudioReactive: true),
            ["NL72K6"] = new ModelDefinition(ProductId: 10, ShapeType: NanoleafShapeType.Rope, SupportsAudioReactive: false),
            ["NL81"] = new ModelDefinition(ProductId: 11, ShapeType: NanoleafShapeType.Block, SupportsAudioReactive: true),
            ["NL72K1"] = new ModelDefinition(ProductId: 15, ShapeType: NanoleafShapeType.Strip, SupportsAudioReactive: false),
            ["NL72K3"] = new ModelDefinition(ProductId: 16, ShapeType: NanoleafShapeType.Strip, SupportsAudioReactive: false),
        };
        /// <summary>
        /// Converts a nanoleaf model name into the respective product ID number.
        /// </summary>
        public static ushort NanoleafModel2PID(string model)
        {
            if (string.IsNullOrWhiteSpace(model))
            {
                return 0;
            }

            if (!TryGetModelDefinition(model, out ModelDefinition definition))
            {
                return 0;
            }

            return definition.ProductId;
        }

        /// <summary>
        /// Converts a nanoleaf model product ID into the respective product model name.
        /// </summary>
        public static string NanoleafPID2Model(ushort productId)
        {
            // A linear scan over the table; product ID 0 or any ID not listed returns an empty
            // string.
            foreach (KeyValuePair<string, ModelDefinition> entry in s_ModelDefinitions)
            {
                if (entry.Value.ProductId == productId)
                {
                    return entry.Key;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// For example, 10 gives Rope and 7 gives Unknown.
        /// </summary>
        public static NanoleafShapeType NanoleafPid2ShapeType(ushort productId)
        {
            foreach (ModelDefinition definition in s_ModelDefinitions.Values)
            {
                if (definition.ProductId == productId)
                {
                    return definition.ShapeType;
                }
            }

            return NanoleafShapeType.Unknown;
        }

        public static bool SupportsAudioReactiveModel(string model)
        {
            // For example, "nl59" gives true, "NL72K1" gives false, and an unknown model gives
            // false.
            return TryGetModelDefinition(model, out ModelDefinition definition) && definition.SupportsAudioReactive;
        }

        private static bool TryGetModelDefinition(string model, out ModelDefinition definition)
        {
            definition = default;
            if (string.IsNullOrWhiteSpace(model))
            {
                return false;
            }

            string token = model.Trim();
            int matchedLength = 0;

            foreach (var entry in s_ModelDefinitions)
            {
                // Skips keys that are not a prefix of the name and keys no longer than the best
                // match so far; for example, " NL72K6-A " is trimmed and matches NL72K6 with
                // length 6.
                if (!token.StartsWith(entry.Key, StringComparison.OrdinalIgnoreCase) || entry.Key.Length <= matchedLength)
                {
                    continue;
                }

                definition = entry.Value;
                matchedLength = entry.Key.Length;
            }

            // matchedLength stays 0 only when no key matched, and definition then keeps its
            // default value.
            return matchedLength > 0;
        }

        private readonly record struct ModelDefinition(ushort ProductId, NanoleafShapeType ShapeType, bool SupportsAudioReactive);

        public enum NanoleafShapeType
        {
            Unknown = 0,
            /// <summary>
            /// None is an alias with value 0, so it compares equal to Unknown, and
            /// default(NanoleafShapeType) is Unknown.
            /// </summary>
            None = Unknown,
            Shape = 1,
            Block = 2,
            Line = 3,
            Rope = 4,
            Strip = 5
        }
    }
}
