using Qualara.Common;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using GdiBrush = System.Drawing.Brush;
using GdiSolidBrush = System.Drawing.SolidBrush;
using Rect = System.Drawing.Rectangle;
using FloatRect = System.Drawing.RectangleF;
using GdiLinearGradientBrush = System.Drawing.Drawing2D.LinearGradientBrush;
using GdiPen = System.Drawing.Pen;

namespace TorleNex.GraphicsDX
{
    /// <summary>
    /// A generic color set of brushes and pens.
    /// </summary>
    /// <remarks>
    /// Brushes should be declared by registering a "factory" which will create them with the correct options.
    /// This allows colorset to be easily extended to new types of brushes/pens as desired.
    /// For simple brushes, which only have a colour as an option, it will pass the factory a colour. For more
    /// complex options, options can be registered which may consist of multiple items, for example brush
    /// gradients have a start and end colour, a start and end position and a direction. Implement an
    /// IEquatable struct with these items in it to define options for a factory.
    /// </remarks>
    public abstract class ColorSet : IDisposable
    {
        #region Helper types

        /// <summary>
        /// Composite key which defines an existing asset in the cache.
        /// </summary>
        private struct ColorAssetKey : IEquatable<ColorAssetKey>
        {
            /// <summary>
            /// colour of the asset (needed for all assets)
            /// </summary>
            public readonly Color Color;

            /// <summary>
            /// Index of the asset type. If the asset type has no options, it is registered with
            /// a builder method that takes only colour as the parameter. In this case this index is set and
            /// can be looked up without compying/hashing the options
            /// </summary>
            public readonly int Index;

            /// <summary>
            /// Options object describing what options have been requested. If the asset type has no options,
            /// this is ignored. Options is a generic object so it can store anything.
            /// </summary>
            public readonly object Options;

            /// <summary>
            /// Index is USE_OPTIONS for assets that have options. For simple assets, Options is
            /// null.
            /// </summary>
            public ColorAssetKey(Color color, int index, object options)
            {
                Color = color;
                Index = index;
                Options = options;
            }

            /// <summary>
            /// Options are compared with object.Equals, so option types need value equality or else
            /// two equal options will produce separate cache entries.
            /// </summary>
            public bool Equals(ColorAssetKey other)
            {
                return Color.Equals(other.Color) && Index == other.Index && object.Equals(Options, other.Options);
            }

            public override bool Equals(object obj)
            {
                if (obj is ColorAssetKey other)
                {
                    return Equals(other);
                }

                return false;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = Color.GetHashCode();
                    hashCode = (hashCode * 397) ^ Index;
                    // A null Options adds 0, matching the null case in Equals.
                    hashCode = (hashCode * 397) ^ (Options != null ? Options.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Identifies an options builder by the pair of asset type and options type. The same asset
        /// type with a different options type counts as a separate registration.
        /// </summary>
        public struct AssetBuilderKey : IEquatable<AssetBuilderKey>
        {
            public readonly Type AssetType;
            public readonly Type OptionsType;

            public AssetBuilderKey(Type assetType, Type optionsType)
            {
                AssetType = assetType;
                OptionsType = optionsType;
            }

            public bool Equals(AssetBuilderKey other)
            {
                return AssetType == other.AssetType && OptionsType == other.OptionsType;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                    return false;

                if (obj.GetType() != this.GetType())
                    return false;

                return Equals((AssetBuilderKey) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return (AssetType.GetHashCode()*397) ^ OptionsType.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Method or lambda which builds an asset with options. The options are stored in a generic Object.
        /// The asset is returned as an Object. Since options are a generic object, they will need to be boxed
        /// into the function equivalent of a generic tuple and then unboxed within it, so this will ikely be
        /// slightly slowe than the simple version
        /// </summary>
        private delegate object OptionAssetBuilder(Color color, object options);

        /// <summary>
        /// Method or lambda which builds simple asset. It is passed only a colour and returns an Object
        /// </summary>
        private delegate object SimpleAssetBuilder(Color color);

        /// <summary>
        /// Disposable object returned by BorrowAssets()
        /// </summary>
        protected class ColorSetAssets : IDisposable
        {
            private readonly ColorSet parent;

            public ColorSetAssets(ColorSet parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Ends the borrow session. Every asset used during the session goes back into the
            /// retained LRU list.
            /// </summary>
            public void Dispose()
            {
                parent.ReturnBorrowedAssets();
            }
        }

        #endregion

        /// <summary>
        /// Index placed in the key when the asset is looked up by its options instead of by a
        /// builder index. It can never clash with a real index, because those start at 0.
        /// </summary>
        private const int USE_OPTIONS = -1;

        /// <summary>
        /// Linked list with latest used node at the end.
        /// Each node has a key and a value (==the asset we're caching)
        /// </summary>
        private readonly LinkedList<KeyValuePair<ColorAssetKey, object>> lru;

        /// <summary>
        /// All nodes in the cache are accessible through their key in a dictionary for quick lookup in the LRU list
        /// </summary>
        private readonly IDictionary<ColorAssetKey, LinkedListNode<KeyValuePair<ColorAssetKey, object>>> allNodes;

        /// <summary>
        /// List of simple asset builders (ones which don't have options). Simple asset builders
        /// can be called via an index which is faster than passing a type
        /// </summary>
        private readonly IList<SimpleAssetBuilder> simpleAssetBuilders;

        /// <summary>
        /// Asset builders for assets with sets of options. Lookup by type is required
        /// so a dictionary keyed by also the option type is required. Two registered
        /// types of asset types e.g. FooBar<Color1> and FooBar<Color2> would be considered
        /// different asset types
        /// </summary>
        private readonly IDictionary<AssetBuilderKey, OptionAssetBuilder> optionAssetBuilders;

        /// <summary>
        /// In service assets. These are moved out of the retained list (if needed)
        /// so they don't vanish until this object is disposed.
        /// </summary>
        private readonly IDictionary<ColorAssetKey, LinkedListNode<KeyValuePair<ColorAssetKey, object>>> usedNodes;

        /// <summary>
        /// Currently in-service assets, which have been borrowed via BorrowAssets.
        /// No assets are retained between calls to BorrowAssets/Dispose pair of calls.
        /// </summary>
        private ColorSetAssets currentAssets;

        /// <summary>
        /// Maximum number of assets when return of borrowed assets.
        /// </summary>
        public int MaxAssetCount { get; set; }

        /// <summary>
        /// Count of retained assets.
        /// </summary>
        public int RetainedAssetsCount => allNodes.Count;

        /// <summary>
        /// Creates a new instance of ColorSet.
        /// </summary>
        /// <param name="maxAssetCount">maximum number of retained assets - how many will be retained,
        ///  when assets are released</param>
        protected ColorSet(int maxAssetCount = 512)
        {
            lru = new LinkedList<KeyValuePair<ColorAssetKey, object>>();
            allNodes = new Dictionary<ColorAssetKey, LinkedListNode<KeyValuePair<ColorAssetKey, object>>>();
            simpleAssetBuilders = new List<SimpleAssetBuilder>();
            optionAssetBuilders = new Dictionary<AssetBuilderKey, OptionAssetBuilder>();
            usedNodes = new Dictionary<ColorAssetKey, LinkedListNode<KeyValuePair<ColorAssetKey, object>>>();
            currentAssets = null;

            // The list fields are set up before this check, so the object stays consistent even if
            // the check throws.
            if (maxAssetCount <= 0) throw new ArgumentException("maxAssetCount must be positive", nameof(maxAssetCount));
            MaxAssetCount = maxAssetCount;
        }

        /// <summary>
        /// Creates a factory method for a (simple) asset type.
        /// </summary>
        /// <typeparam name="TAsset">asset type to register</typeparam>
        /// <param name="builder">factory method (can be lambda)</param>
        /// <returns>index which can be used to look up the asset</returns>
        protected int RegisterAssetBuilder<TAsset>(Func<Color, TAsset> builder)
        {
            // The builder is wrapped so that the list can hold builders of any asset type. The
            // returned index is the position of this builder in registration order.
            simpleAssetBuilders.Add(c => builder(c));
            return simpleAssetBuilders.Count - 1;
        }

        /// <summary>
        /// Creates a factory method for an asset type with options.
        /// </summary>
        /// <typeparam name="TAsset">asset type to register</typeparam>
        /// <typeparam name="TOptions">type of options object (must implement IEquatable)</typeparam>
        /// <param name="builder">factory method (can be lambda)</param>
        protected void RegisterAssetBuilder<TAsset, TOptions>(Func<Color, TOptions, TAsset> builder)
            where TOptions : IEquatable<TOptions>
        {
            var assetType = typeof (TAsset);
            var optionsType = typeof (TOptions);
            var key = new AssetBuilderKey(assetType, optionsType);
            // Registering the same asset and options type pair twice throws an exception instead
            // of replacing the earlier builder.
            if (optionAssetBuilders.ContainsKey(key))
                throw new ArgumentException("A builder had already been registered for asset type "
                                              + ReflectionUtils.GetReadableName(assetType)
                                              + ", options type "
                                              + ReflectionUtils.GetReadableName(optionsType));

            // The options are cast back to TOptions. Passing options of a different type would
            // fail at this cast.
            optionAssetBuilders[key] = (c, o) => builder(c, (TOptions)o);
        }

        /// <summary>
        /// Gets an indexed asset object, ensuring that an asset object of that type/colour
        /// (and indeed options, if applicable), and it'll then be retained in the cache when
        /// assets are returned.
        /// </summary>
        /// <exception cref="ArgumentException">if the asset asset type/option is not registered
        /// or if the colour is not valid</exception>
        /// <returns>the desired asset</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TAsset GetOrCreateIndexedAsset<TAsset>(Color color, int assetTypeIndex)
        {
            // The cache is checked before the index is validated, so an out-of-range index only
            // throws when nothing is cached under that key.
            var key = new ColorAssetKey(color, assetTypeIndex, null);

            var existing = FindAsset(key);
            if (existing != null)
                return (TAsset)existing;

            if (assetTypeIndex < 0 || assetTypeIndex >= simpleAssetBuilders.Count)
                throw new ArgumentException($"assetTypeIndex must be between 0 and {simpleAssetBuilders.Count - 1}, but was {assetTypeIndex}", nameof(assetTypeIndex));

            var item = simpleAssetBuilders[assetTypeIndex](color);
            return CreateNewAsset<TAsset>(key, item);
        }

        /// <summary>
        /// Gets an asset object, ensuring that an asset object of that type/colour/options
        /// exists, and causing it to be retained in the cache when assets are returned.
        /// </summary>
        /// <exception cref="ArgumentException">if the asset asset type/option is not registered
        /// or if the colour is not valid</exception>
        /// <returns>the desired asset</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TAsset GetOrCreateOptionsAsset<TAsset, TOptions>(Color color, [NotNull] TOptions options)
        {
            // The asset key is made from the colour, the asset type and the options together, so
            // two asset types sharing the same colour and equal options get separate entries.
            var key = new ColorAssetKey(color, USE_OPTIONS, Tuple.Create(typeof(TAsset), options));

            var existing = FindAsset(key);
            if (existing != null)
                return (TAsset)existing;

            // The builder is looked up by the pair of asset and options types, so there is only
            // one builder per pair.
            var builderKey = new AssetBuilderKey(typeof(TAsset), typeof(TOptions));
            if (!optionAssetBuilders.TryGetValue(builderKey, out var builder))
                throw new ArgumentException("No builder had been registered for for asset type "
                                              + ReflectionUtils.GetReadableName(typeof (TAsset))
                                              + ", options type " + ReflectionUtils.GetReadableName(typeof (TOptions)));
            var item = (TAsset)builder(color, options);
            return CreateNewAsset<TAsset>(key, item);
        }

        /// <returns>the asset or null if it hasn't been cretaed yet</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private object FindAsset(ColorAssetKey key)
        {
            // Assets already taken this session are returned as they are.
            if (usedNodes.TryGetValue(key, out var node))
                return node.Value.Value;
            // A retained asset is taken off the LRU list for the rest of the session, so eviction
            // can never dispose it while it is in use. It is still kept in allNodes.
            if (allNodes.TryGetValue(key, out node))
            {
                usedNodes[key] = node;
                lru.Remove(node); // lru order will be resolved when we exit
                return node.Value.Value;
            }
            return null;
        }
        
        /// <summary>
        /// Creates the asset and stores it int he cache. Must be called only once for each key
        /// </summary>
        private TAsset CreateNewAsset<TAsset>(ColorAssetKey key, object item)
        {
            // The new node is not added to the LRU list yet. It is appended there when the session
            // ends.
            var newNode = new LinkedListNode<KeyValuePair<ColorAssetKey,object>>(
                    new KeyValuePair<ColorAssetKey, object>(key, item));
                usedNodes[key] = newNode;
                allNodes[key] = newNode;
                return (TAsset) item;
        }

        /// <summary>
        /// Borrows current assets. They will be retained for at least the current borrow session (when the
        /// returned IDisposable is disposed)
        /// </summary>
        /// <exception cref="InvalidOperationException">if assets are already borrowed</exception>
        public IDisposable BorrowAssets()
        {
            // Only one borrow session can be open at a time.
            if (currentAssets != null)
                throw new InvalidOperationException(
                    "Temporary assets have already been borrowed; dispose of them before calling BorrowAssets() again");

            // This token is the only value that GetAsset will accept, until the session is
            // returned.
            currentAssets = new ColorSetAssets(this);
            return currentAssets;
        }

        /// <summary>
        /// Gets an asset which had been registered as a simple asset, i.e. the asset we want only takes a colour
        /// into account - there are no other options to consider
        /// </summary>
        /// <typeparam name="TAsset">type of asset</typeparam>
        /// <param name="borrowedAssets">"Token" storing the assets which have been borrowed in the current session</param>
        /// <param name="color">colour of the asset</param>
        /// <param name="assetBuilderIndex">Index of the asset builder, which can be looked up by name</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TAsset GetAsset<TAsset>( IDisposable borrowedAssets, Color color, int assetBuilderIndex)
        {
            // fast check which should normally be true, to check for correct calling syntax
            // (normally you need a using() block around assets)
            if (!ReferenceEquals(currentAssets, borrowedAssets))
                throw new InvalidOperationException(
                    "Call BorrowAssets() first, then pass the object it returns to this method.");
            // The token is checked by reference, so a token from an earlier session is rejected.
            return GetOrCreateIndexedAsset<TAsset>(color, assetBuilderIndex);
        }


        /// <summary>
        /// Gets an asset which had been registered as a complex asset/ asset with options,
        /// i.e. the asset we want not only takes a colour into account,
        /// but also depends on some options, such as direction.
        /// Options need to be comparable to each other via the IEquaitable interface - and translated into some codes
        /// for comparing in the colour pool. Boxed types are supported but as a general rule it's advisable to
        /// unsafely declare IEqautable structs for options objectsm which store what you need with as little overhead
        /// as possible, e.g. side to side gradient brush options:
        /// struct LinearGradientBrushOptions : IEquatable<LinearGradientBrushOptions>
        /// {
        ///     Rectangle Bounds;
        ///     Color Colour1;
        ///     Color Colour2;
        /// }
        /// </summary>
        /// <typeparam name="TAsset">type of asset</typeparam>
        /// <typeparam name="TOptions">options type</typeparam>
        /// <param name="borrowedAssets">"Token" storing the assets which have been borrowed in the current session</param>
        /// <param name="color">colour of the asset</param>
        /// <param name="options">individual options for the particular asset type</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TAsset GetAsset<TAsset, TOptions>(IDisposable borrowedAssets, Color color, TOptions options)
        {
            // fast check which should normally be true, to check for correct calling syntax
            // (normally you need a using() block around assets)
            if (!ReferenceEquals(currentAssets, borrowedAssets))
                throw new InvalidOperationException(
                    "Call BorrowAssets() first, then pass the object it returns to this method.");

            // Any non-null options value works as a key, but Equals and GetHashCode on it decide
            // when cache entries are reused.
            return GetOrCreateOptionsAsset<TAsset, TOptions>(color, options);
        }

        /// <summary>
        /// Called by ColorSet.ColorSetAssets when a "session" is complete and all references are returned.
        /// </summary>
        protected internal void ReturnBorrowedAssets()
        {
            // Used nodes are appended to the end of the list, so the assets from this session
            // become the most recently used. Nodes that are new this session go into the list here
            // for the first time.
            foreach(var node in usedNodes.Values)
            {
                lru.AddLast(node);
                allNodes[node.Value.Key] = node;
            }

            // remove assets from the start of the list until we're below the expected amount
            while (lru.Count > MaxAssetCount)
            {
                var nodeToRemove = lru.First;
                // The list cannot be empty while its Count is above the limit, but the loop stops
                // anyway if no first node is found.
                if (nodeToRemove == null) break;
                lru.RemoveFirst();
                allNodes.Remove(nodeToRemove.Value.Key);
                if (nodeToRemove.Value.Value is IDisposable disposableAsset)
                    disposableAsset.Dispose();
            }
            usedNodes.Clear();
            // Clearing the token allows the next BorrowAssets call to succeed.
            currentAssets = null;
        }
        
        /// <summary>
        /// Enumerates the retained assets in the cache, most recently used first.
        /// </summary>
        public IEnumerable<object> RetainedAssets()
        {
            // Walks backwards from the end of the list, which holds the most recently used asset.
            var node = lru.Last;
            while (node != null)
            {
                yield return node.Value.Value;
                node = node.Previous;
            }
        }

        /// <summary>
        /// Disposes all assets.
        /// </summary>
        public virtual void Dispose()
        {
            // Any open session is returned first so that borrowed assets end up in allNodes and
            // are disposed below. Eviction may already dispose some assets during this return.
            ReturnBorrowedAssets();
            // dispose of all assets in the cache
            foreach (var node in allNodes.Values)
                if (node.Value.Value is IDisposable disposableAsset)
                    disposableAsset.Dispose();
            // Clearing both collections leaves an empty cache behind.
            lru.Clear();
            allNodes.Clear();
        }
    }
}
