using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Builds the advanced tree (plan G-5b-2) from the curated catalog and a live bridge
/// snapshot: catalog sections bucket their properties (catalog widget hints win;
/// shader-side enum attributes as a fallback), emission follows catalog order with empty
/// sections pruned, and live properties the catalog does not mention are grafted after
/// the catalog sections — into Thry MarkerBlock folds (m_/m_start_/m_end_/s_start_/s_end_;
/// folds a hidden catalog section covers are suppressed entirely) when markers are
/// present, otherwise grouped by their Header attributes. hideInInspector and the
/// dummy/optimizer properties stay invisible.
/// Pure mapping.
/// </summary>
public static class AdvancedMaterialTree
{
    /// <summary>Build the tree for a material from the catalog and a bridge description.</summary>
    /// <returns>Root sections (hidden sections excluded).</returns>
    public static IReadOnlyList<AdvancedTreeSection> Build(ShaderCatalog? catalog, BridgeMaterialDescription description)
    {
        var byName = new Dictionary<string, BridgeShaderProperty>(StringComparer.Ordinal);
        foreach (var property in description.Properties)
        {
            // On duplicate property names the first occurrence wins, and later entries with the
            // same name are never looked up.
            byName.TryAdd(property.Name, property);
        }

        var sections = new List<AdvancedTreeSection>();
        var consumed = new HashSet<string>(StringComparer.Ordinal);
        var hiddenIds = new HashSet<string>(StringComparer.Ordinal);
        var catalogNodes = new List<Node>();
        var byId = new Dictionary<string, Node>(StringComparer.Ordinal);

        foreach (var section in catalog?.Sections ?? Array.Empty<ShaderCatalogSection>())
        {
            if (section.Hidden)
            {
                // Fold suppression: the section and its body are superseded
                // entirely—a half-shown fold is worse than none.
                hiddenIds.Add(section.Id);
                foreach (var hidden in section.Properties)
                {
                    consumed.Add(hidden.Name);
                }

                if (section.EnableProperty is { } hiddenEnable)
                {
                    consumed.Add(hiddenEnable);
                }

                continue;
            }

            var rows = new List<AdvancedTreeRow>();
            foreach (var property in section.Properties)
            {
                // Skips properties the live material lacks. consumed.Add also drops a property
                // already claimed, either by an earlier section or by a hidden section listed
                // earlier, so each property appears at most once. A hidden section listed after a
                // visible one cannot take back rows already claimed.
                if (!byName.TryGetValue(property.Name, out var bProperty) || !consumed.Add(property.Name))
                {
                    continue;
                }

                var kind = property.Control;
                var options = property.EnumOptions;
                var values = property.EnumValues;
                // An enum hint is only usable when options and values are non-empty and parallel.
                // For example, 3 options with 2 values falls through to the shader attributes or
                // to a plain float.
                if (kind == "enum" && (options is null || options.Count == 0 || values is null || options.Count != values.Count))
                {
                    // Catalog enum without usable options: try the property's
                    // own shader-side enum attributes (plan G-5b-3) before
                    // settling for a plain float row.
                    if (ShaderEnumDrawers.Parse(bProperty.Attributes) is { } derived)
                    {
                        (options, values) = derived;
                    }
                    else
                    {
                        kind = "float";
                        options = null;
                        values = null;
                    }
                }

                // Catalog labels and limits take priority. Min and Max fall back to the live range
                // only when the catalog leaves them null.
                rows.Add(new AdvancedTreeRow(
                    bProperty,
                    kind,
                    property.LabelEn,
                    property.LabelJa,
                    options,
                    values,
                    property.Min ?? bProperty.RangeMin,
                    property.Max ?? bProperty.RangeMax));
            }

            double? enableValue = null;
            if (section.EnableProperty is { } enableName && byName.TryGetValue(enableName, out var enableProperty))
            {
                // The enable toggle is claimed so it is not repeated as a leftover row. A catalog
                // enable property missing from the live material leaves enableValue null.
                consumed.Add(enableName);
                enableValue = enableProperty.Value;
            }

            var node = new Node(section, rows, enableValue);
            catalogNodes.Add(node);
            // With duplicate section ids the first node owns the id for parenting and fold lookup.
            // Later duplicates are still emitted from catalogNodes.
            byId.TryAdd(section.Id, node);
        }

        // Live Thry markers switch leftover placement to the fold-aware merge.
        var attributeMarkers = description.Properties.Any(
            static p => ThryMarker(p, out _, out _));

        var extraRoots = new List<LeftoverNode>();
        var bucketRows = new List<AdvancedTreeRow>();
        // The merge runs before nesting and emission, so leftover rows and live folds added to
        // catalog nodes are counted when Emit decides whether a section is empty.
        if (attributeMarkers)
        {
            MergeThryLeftovers(byId, hiddenIds, description, consumed, extraRoots, bucketRows);
        }

        // Nest section children under their parents; emit top-level nodes.
        var roots = new List<Node>();
        foreach (var node in catalogNodes)
        {
            // A ParentId that names no known section, or names the section itself, leaves the node
            // at the root instead of dropping it.
            if (node.Section.ParentId is not null
                && byId.TryGetValue(node.Section.ParentId, out var parent)
                && !ReferenceEquals(parent, node))
            {
                parent.Children.Add(node);
            }
            else
            {
                roots.Add(node);
            }
        }

        foreach (var node in roots)
        {
            if (Emit(node) is { } section)
            {
                sections.Add(section);
            }
        }

        // This branch must match the one taken above. The marker merge has already claimed
        // leftovers into consumed, so the header pass only runs when it did not.
        if (attributeMarkers)
        {
            // Leftovers outside any fold land in the bucket section; folds
            // the catalog does not cover follow as their own roots.
            if (bucketRows.Count > 0)
            {
                // Rows outside every fold go into one section whose id and label are both
                // "__other". It comes after all catalog sections and before the uncovered live
                // folds.
                sections.Add(new AdvancedTreeSection("__other", "__other", null, null, null, null, bucketRows));
            }

            foreach (var node in extraRoots)
            {
                if (EmitLive(node) is { } stray)
                {
                    sections.Add(stray);
                }
            }
        }
        else
        {
            sections.AddRange(HeaderLeftoverSections(description, consumed));
        }

        return sections;
    }

    private static AdvancedTreeSection? Emit(Node node)
    {
        var children = new List<AdvancedTreeSection>();
        foreach (var child in node.Children)
        {
            if (Emit(child) is { } sub)
            {
                children.Add(sub);
            }
        }

        // Dynamic folds: fold markers parent their members as children.
        foreach (var live in node.LiveChildren)
        {
            if (EmitLive(live) is { } stray)
            {
                children.Add(stray);
            }
        }

        // A section with an enable value is kept even with no rows or children, so its toggle
        // stays reachable.
        if (node.Rows.Count == 0 && node.EnableValue is null && children.Count == 0)
        {
            return null;
        }

        var section = node.Section;
        return new AdvancedTreeSection(
            section.Id,
            section.LabelEn,
            section.LabelJa,
            section.EnableProperty,
            section.EnableKeyword,
            node.EnableValue,
            node.Rows)
        {
            Children = children,
        };
    }

    private static AdvancedTreeSection? EmitLive(LeftoverNode node)
    {
        var children = new List<AdvancedTreeSection>();
        foreach (var child in node.Children)
        {
            if (EmitLive(child) is { } sub)
            {
                children.Add(sub);
            }
        }

        // Live folds have no enable toggle, so only rows or surviving children keep them.
        if (node.Rows.Count == 0 && children.Count == 0)
        {
            return null;
        }

        return new AdvancedTreeSection(node.Id, node.LabelEn, null, null, null, null, node.Rows)
        {
            Children = children,
        };
    }

    /// <summary>
    /// Groups leftovers by their Header attributes in source order; rows before
    /// the first header land in an "__other" section.
    /// </summary>
    private static List<AdvancedTreeSection> HeaderLeftoverSections(BridgeMaterialDescription description, HashSet<string> consumed)
    {
        var leftoverSections = new List<AdvancedTreeSection>();
        List<AdvancedTreeRow>? current = null;
        var currentLabel = "__other";
        void Flush()
        {
            if (current is { Count: > 0 })
            {
                // Every header group shares the id "__other", so groups are told apart only by
                // label and position. Empty groups, such as a header whose property is the only
                // row, are never emitted, because the row is added before the next flush.
                leftoverSections.Add(new AdvancedTreeSection("__other", currentLabel, null, null, null, null, current));
            }
        }

        foreach (var property in description.Properties)
        {
            if (!IsLeftover(property, consumed))
            {
                continue;
            }

            // A header starts a new group that includes the property carrying it. Rows before the
            // first header use the "__other" label.
            if (HeaderOf(property) is { } section)
            {
                Flush();
                current = new List<AdvancedTreeRow>();
                currentLabel = section;
            }

            (current ??= new List<AdvancedTreeRow>()).Add(DeriveRow(property));
        }

        Flush();
        return leftoverSections;
    }

    /// <summary>
    /// Thry MarkerBlock folds the catalog covers feed their catalog sections; leftovers
    /// are placed by their own markers: start/end pairs in source order, nested pairs
    /// as children of their enclosing fold.
    /// </summary>
    private static void MergeThryLeftovers(
        Dictionary<string, Node> byId,
        HashSet<string> hiddenIds,
        BridgeMaterialDescription description,
        HashSet<string> consumed,
        List<LeftoverNode> extraRoots,
        List<AdvancedTreeRow> bucketRows)
    {
        // Rows outside any fold land in the one bucket section.
        var bucket = new LeftoverTarget(null, new LeftoverNode("__other", "__other", false));
        // The bucket is the ambient target until the first named category marker replaces it.
        var category = bucket;
        var stack = new Stack<LeftoverTarget>();

        // Source-order walk: start/end markers nest folds, category markers
        // start a fresh root.
        foreach (var property in description.Properties)
        {
            if (!ThryMarker(property, out var kind, out var id))
            {
                if (IsLeftover(property, consumed))
                {
                    Target().Add(DeriveRow(property));
                }

                continue;
            }

            switch (kind)
            {
                case MarkerKind.Category:
                    // A named category fold starts a fresh root and becomes
                    // the ambient target for rows outside any start/end pair.
                    if (id.Length > 0)
                    {
                        // A category marker closes any unbalanced start markers still open, so
                        // folds cannot leak across categories.
                        stack.Clear();
                        category = MakeNode(id, parentSuppressed: false, parent: null);
                    }

                    break;
                case MarkerKind.Start:
                    var parent = Target();
                    // An unnamed start marker pushes its enclosing target again, so the matching
                    // end marker still pops exactly one level.
                    stack.Push(id.Length == 0 ? parent : MakeNode(id, parent.Suppressed, parent));
                    break;
                case MarkerKind.End:
                    // End markers with no open fold are ignored instead of throwing.
                    if (stack.Count > 0)
                    {
                        stack.Pop();
                    }

                    break;
            }
        }

        // Only bucket rows are returned here. Rows in catalog or live folds already sit in those
        // nodes' lists.
        bucketRows.AddRange(bucket.Rows);

        LeftoverTarget Target() => stack.Count > 0 ? stack.Peek() : category;

        LeftoverTarget MakeNode(string id, bool parentSuppressed, LeftoverTarget? parent)
        {
            // A fold the catalog covers feeds the curated section, unless
            // an enclosing fold is suppressed.
            if (!parentSuppressed && byId.TryGetValue(id, out var catalogNode))
            {
                return new LeftoverTarget(catalogNode, null);
            }

            // A fold a hidden catalog section covers, or any fold beneath it,
            // contributes nothing: header, rows, and descendant folds alike.
            var node = new LeftoverNode(
                id,
                Humanize(id),
                parentSuppressed || hiddenIds.Contains(id));
            // Suppressed nodes are never attached to the tree, and LeftoverTarget.Add drops their
            // rows. Their properties are still claimed, so they do not reappear in the bucket.
            if (!node.Suppressed)
            {
                if (parent is null)
                {
                    extraRoots.Add(node);
                }
                else
                {
                    parent.AddChild(node);
                }
            }

            return new LeftoverTarget(null, node);
        }
    }

    /// <summary>Visible live property not yet consumed; claims it when it is.</summary>
    private static bool IsLeftover(BridgeShaderProperty property, HashSet<string> consumed)
        => !consumed.Contains(property.Name)
            && !property.Flags.Contains("hideInInspector", StringComparer.Ordinal)
            && !string.Equals(property.Name, "_DummyProperty", StringComparison.Ordinal)
            && !string.Equals(property.Name, "_ShaderOptimizerEnabled", StringComparison.Ordinal)
            && consumed.Add(property.Name);

    /// <summary>Thry MarkerBlock markers: hideInInspector floats named m_/m_start_/m_end_/s_start_/s_end_.</summary>
    private static bool ThryMarker(
        BridgeShaderProperty property,
        out MarkerKind kind,
        out string id)
    {
        // These defaults are meaningless when the method returns false. Callers read kind and id
        // only on true.
        kind = MarkerKind.End;
        id = "";
        // Only hidden float properties count as markers. Because of hideInInspector they are also
        // never leftovers, so markers never become rows.
        if (!property.Type.Equals("float", StringComparison.Ordinal)
            || !property.Flags.Contains("hideInInspector", StringComparer.Ordinal))
        {
            return false;
        }

        // Longest prefixes first: m_start_Foo also starts-with m_Foo.
        foreach (var (prefix, markerKind) in MarkerPrefixes)
        {
            // The id may be empty, for example "m_start_". The Start case treats that as an
            // anonymous fold.
            if (property.Name.StartsWith(prefix, StringComparison.Ordinal))
            {
                kind = markerKind;
                id = property.Name[prefix.Length..];
                return true;
            }
        }

        // The bare m_ check runs after the table, so "m_end_X" is an End marker and not a category
        // named "end_X".
        if (property.Name.StartsWith("m_", StringComparison.Ordinal))
        {
            kind = MarkerKind.Category;
            id = property.Name[2..];
            return true;
        }

        return false;
    }

    /// <summary>Start/end prefixes, checked before the bare m_ category prefix.</summary>
    private static readonly (string Prefix, MarkerKind Kind)[] MarkerPrefixes =
    {
        ("m_start_", MarkerKind.Start),
        ("m_end_", MarkerKind.End),
        ("s_start_", MarkerKind.Start),
        ("s_end_", MarkerKind.End),
    };

    /// <summary>camelCase/snake_case identifier to spaced title.</summary>
    private static string Humanize(string id)
    {
        var builder = new System.Text.StringBuilder(id.Length + 8);
        var boundary = true;
        for (var i = 0; i < id.Length; i++)
        {
            var character = id[i];
            if (character == '_')
            {
                boundary = true;
                continue;
            }

            // The character before is only read when boundary is false. That never happens at
            // index 0, so id[i - 1] stays in range. For example, "mainColor2" becomes "Main Color
            // 2", "HDRColor" becomes "HDR Color" and "rim_light" becomes "Rim Light".
            var split = boundary
                || (char.IsUpper(character) && (char.IsLower(id[i - 1]) || char.IsDigit(id[i - 1])))
                || (char.IsUpper(character) && char.IsUpper(id[i - 1]) && i + 1 < id.Length && char.IsLower(id[i + 1]))
                || (char.IsDigit(character) && char.IsLetter(id[i - 1]));
            if (split && builder.Length > 0)
            {
                builder.Append(' ');
            }

            // Only the first letter of each word is uppercased. The rest keep their case, so
            // acronyms stay intact.
            builder.Append(split ? char.ToUpperInvariant(character) : character);
            boundary = false;
        }

        return builder.ToString();
    }

    /// <summary>Label of a property's Header(...) attribute ("Main Color" group); null when it has none.</summary>
    private static string? HeaderOf(BridgeShaderProperty property)
    {
        foreach (var attribute in property.Attributes)
        {
            // The first Header attribute wins. For example, "Header( Main Color )" gives "Main
            // Color". An empty label is returned as "", not null.
            if (attribute.StartsWith("Header(", StringComparison.Ordinal) && attribute.EndsWith(')'))
            {
                return attribute[7..^1].Trim();
            }
        }

        return null;
    }

    /// <summary>Kind hint for a property the catalog never mentioned — widget-mapping attributes first.</summary>
    private static AdvancedTreeRow DeriveRow(BridgeShaderProperty property)
    {
        // Shader-side enum attributes (plan G-5b-3) before the type fallback:
        // EnumW/EnumS grafted leftovers are enums, not floats.
        var derived = ShaderEnumDrawers.Parse(property.Attributes);
        // The arm order sets priority. Texture, color and vector types ignore attributes. A toggle
        // attribute beats enum attributes, and enum beats the range type, so an enum-drawn range
        // becomes a dropdown.
        var kind = property.Type switch
        {
            "texture" => "texture",
            "color" => "color",
            "vector" => "vector",
            _ when property.Attributes.Any(IsToggleAttribute) => "toggle",
            _ when derived is not null => "enum",
            "range" => "range",
            _ => "float",
        };

        return new AdvancedTreeRow(
            property,
            kind,
            property.Name,
            null,
            kind == "enum" ? derived?.Item1 : null,
            kind == "enum" ? derived?.Item2 : null,
            property.RangeMin,
            property.RangeMax);
    }

    private static bool IsToggleAttribute(string attribute)
        => attribute.Equals("ToggleUI", StringComparison.Ordinal)
            || attribute.Equals("MaterialToggle", StringComparison.Ordinal)
            || attribute.Equals("Toggle", StringComparison.Ordinal)
            || attribute.StartsWith("Toggle(", StringComparison.Ordinal)
            || attribute.StartsWith("lilToggle", StringComparison.Ordinal)
            || attribute.StartsWith("ThryToggle", StringComparison.Ordinal);

    private sealed class Node(ShaderCatalogSection section, List<AdvancedTreeRow> rows, double? enableValue)
    {
        public ShaderCatalogSection Section { get; } = section;

        public List<AdvancedTreeRow> Rows { get; } = rows;

        public double? EnableValue { get; } = enableValue;

        public List<Node> Children { get; } = new();

        public List<LeftoverNode> LiveChildren { get; } = new();
    }

    /// <summary>A leftover (or folded-out) section, mirroring Node's shape minus
    /// the writeback anchors (no enable values, no ParentId siblings).</summary>
    private sealed class LeftoverNode(string id, string labelEn, bool suppressed)
    {
        public string Id { get; } = id;

        public string LabelEn { get; } = labelEn;

        public bool Suppressed { get; } = suppressed;

        public List<AdvancedTreeRow> Rows { get; } = new();

        public List<LeftoverNode> Children { get; } = new();
    }

    /// <summary>Where new rows/children land: a catalog fold's curated rows or a
    /// live node's own lists; suppressed targets absorb everything (curated world).</summary>
    private sealed class LeftoverTarget
    {
        private readonly Node? node;
        private readonly LeftoverNode? liveNode;

        public LeftoverTarget(Node? catalogNode, LeftoverNode? liveNode)
        {
            node = catalogNode;
            this.liveNode = liveNode;
            // Catalog targets are never suppressed. A covered fold beneath a hidden one never
            // reaches here, because MakeNode builds a suppressed live node instead.
            Suppressed = liveNode?.Suppressed ?? false;
            // Exactly one of catalogNode or liveNode is expected to be non-null. Rows aliases that
            // node's list, so additions land directly in the tree being built.
            Rows = node?.Rows ?? liveNode!.Rows;
        }

        public bool Suppressed { get; }

        public List<AdvancedTreeRow> Rows { get; }

        public void Add(AdvancedTreeRow row)
        {
            if (!Suppressed)
            {
                Rows.Add(row);
            }
        }

        public void AddChild(LeftoverNode child)
        {
            // Live folds under a catalog section go to LiveChildren. Emit places them after the
            // catalog children.
            if (node is not null)
            {
                node.LiveChildren.Add(child);
            }
            else
            {
                liveNode!.Children.Add(child);
            }
        }
    }

    private enum MarkerKind
    {
        Category,
        Start,
        End,
    }
}
