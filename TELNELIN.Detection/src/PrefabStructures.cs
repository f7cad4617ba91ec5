using System.Collections.ObjectModel;

namespace TELNELIN.Detection;

/// <summary>
/// The hierarchical structure a Prefab guid stands for once its nesting is assembled. A model instantiates exactly as exported; a prefab that nests
/// another prefab is assembled from the serialized prefab graph, into which the graph of any processed package that ships the nested guid is
/// grafted.
/// </summary>
internal sealed class PrefabStructures
{
    /// <summary>
    /// FileID of the implicit GameObject Unity gives a model asset, and of its root Transform.
    /// </summary>
    internal const long ModelRootObjectId = 919132149155446097L;
    internal const long ModelRootTransformId = -8679921383154817045L;
    private const long IdMask = 0x7fffffffffffffff;
    private const int MaxDepth = 8;
    private const int MaxHierarchyDepth = 512;
    private readonly IReadOnlyDictionary<string, string> _paths;
    private readonly IReadOnlyDictionary<string, PrefabGraph> _prefabs;
    private readonly IReadOnlyDictionary<string, IReadOnlyList<FbxModelNode>> _models;
    private readonly Dictionary<string, string> _guids = new(StringComparer.OrdinalIgnoreCase);

    public PrefabStructures(IReadOnlyDictionary<string, string> paths,
        IReadOnlyDictionary<string, PrefabGraph> prefabs,
        IReadOnlyDictionary<string, IReadOnlyList<FbxModelNode>> models)
    {
        _paths = paths;
        _prefabs = prefabs;
        _models = models;
        // Paths map back to guids for lookup by project path; when two guids share a path, the
        // first one listed keeps it.
        foreach (var (guid, path) in paths) _guids.TryAdd(path, guid);
    }

    /// <summary>
    /// The combined read over every processed package; the first package that maps a guid decides its path, graph and model.
    /// </summary>
    public static PrefabStructures Of(IEnumerable<PackageSurvey> packages)
    {
        var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var prefabs = new Dictionary<string, PrefabGraph>(StringComparer.OrdinalIgnoreCase);
        var models = new Dictionary<string, IReadOnlyList<FbxModelNode>>(StringComparer.OrdinalIgnoreCase);
        foreach (var package in packages)
        {
            foreach (var (guid, path) in package.Paths)
            {
                paths.TryAdd(guid, path);
                // Packages are read in the order given; a guid maps to a graph only when that same
                // package's path has a parsed graph.
                if (package.Prefabs.TryGetValue(path, out var prefab) && prefab.Graph is { } graph) prefabs.TryAdd(guid, graph);
            }
            foreach (var (guid, roots) in package.Models) models.TryAdd(guid, roots);
        }

        return new PrefabStructures(paths, prefabs, models);
    }

    /// <summary>
    /// The paths of the renderers the Prefab at this path places as authored, followed by the hides of its source models, or <c>null</c> when
    /// the Prefab cannot be assembled.
    /// </summary>
    public IReadOnlyCollection<string>? StructureOf(string projectPath)
    {
        if (Read(projectPath) is not var (built, renderers, _)) return null;
        List<string> paths = [];
        paths.AddRange(TELNELIN.Core.Wardrobe.ColorwaySiblings.ActiveAsAuthored(renderers));
        paths.AddRange(built.Hides.Values.Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal));
        return new ReadOnlyCollection<string>(paths);
    }

    /// <summary>
    /// The number of renderers and effects this prefab places once assembled, or <c>null</c> when it cannot be assembled, or when it places
    /// nothing counted while an effect in it went uncounted.
    /// </summary>
    public int? VisibleCountOf(string projectPath)
    {
        if (Read(projectPath) is not var (built, renderers, effects)) return null;
        var visible = renderers.Count + effects;
        // Zero visible parts with an effect left uncounted cannot be told from an empty item, so
        // the count is withheld.
        return visible == 0 && built.EffectsUncounted ? null : visible;
    }

    /// <summary>
    /// The assembled structure, its renderers with their authored active flags, and the number of effects placed outside any renderer.
    /// </summary>
    private (Built Root, List<(string Path, bool Active)> Renderers, int Effects)? Read(string projectPath)
    {
        if (!_guids.TryGetValue(projectPath, out var guid) || Resolve(guid, 0) is not { } root) return null;
        List<(string Path, bool Active)> renderers = [];
        var effects = 0;
        return Collect(root.Root, string.Empty, renderers, ref effects, [], 0) ? (root, renderers, effects) : null;
    }

    private sealed class Node(string name, bool active, bool renderer)
    {
        public string Name { get; set; } = name;
        public bool Active { get; set; } = active;
        public bool Renderer { get; set; } = renderer;
        /// <summary>Whether a particle system sits on this node.</summary>
        public bool Effect { get; set; }
        public Node? Parent { get; set; }
        public List<Node> Children { get; } = [];
        public void Add(Node child) { child.Parent = this; Children.Add(child); }
    }

    /// <summary>
    /// One level's built structure: its Hierarchy root, every GameObject and Transform FileID mapped to its node — including mappings a stripped
    /// component anchors to a nested instance — the source objects overrides turned off, and whether an effect in it could not be counted.
    /// </summary>
    private sealed record Built(Node Root, Dictionary<long, Node> Ids, Dictionary<long, string> Hides, bool EffectsUncounted = false);

    /// <summary>
    /// Assembles the Prefab a guid stands for: a model instantiates exactly as exported; a prefab assembles its serialized graph, grafting in the
    /// structure of each nested guid recursively; otherwise, or past the nesting limit, the guid cannot be assembled.
    /// </summary>
    private Built? Resolve(string guid, int depth)
    {
        // Nesting is limited to MaxDepth levels below the starting prefab; deeper chains,
        // including guids that nest themselves, fail instead of recursing without end.
        if (depth > MaxDepth) return null;
        // A guid that is a model is never read as a prefab, even when a package also ships a
        // prefab graph for it.
        if (_models.TryGetValue(guid, out var roots)) return FromModel(guid, roots);
        return _prefabs.TryGetValue(guid, out var prefab) ? FromPrefab(prefab, depth) : null;
    }

    private Built FromModel(string guid, IReadOnlyList<FbxModelNode> roots)
    {
        static Node Copy(FbxModelNode source)
        {
            Node node = new(source.Name, true, source.HasMesh);
            foreach (var child in source.Children) node.Add(Copy(child));
            return node;
        }

        // The model's root takes the file name; a guid with no known path gives an empty root
        // name.
        var file = Path.GetFileNameWithoutExtension(_paths.GetValueOrDefault(guid) ?? string.Empty);
        Node top;
        // One exported root becomes the root itself; several get a shared synthetic parent that
        // carries no renderer.
        if (roots.Count == 1)
        {
            top = Copy(roots[0]);
            top.Name = file;
        }
        else
        {
            top = new Node(file, true, false);
            foreach (var root in roots) top.Add(Copy(root));
        }

        // Both fixed root ids map to the top node so that overrides and parents from an instance
        // of this model can reach it.
        return new Built(top, new() { [ModelRootObjectId] = top, [ModelRootTransformId] = top }, new Dictionary<long, string>());
    }

    private Built? FromPrefab(PrefabGraph graph, int depth)
    {
        Dictionary<long, Node> ids = [];
        var hides = new Dictionary<long, string>();
        foreach (var (id, (name, active)) in graph.Objects) ids[id] = new Node(name, active, false);

        Dictionary<long, Node?> nested = [];
        var effects = false;
        foreach (var (instanceRoot, instance) in graph.Instances)
        {
            if (Resolve(instance.SourceGuid, depth + 1) is not { } source || !Override(instance, source)) return null;
            effects |= source.EffectsUncounted;
            nested[instanceRoot] = source.Root;
            // A nested object's id in this file is its source id XOR the instance root id, with
            // the sign bit cleared; TryAdd keeps ids this file already declares ahead of grafted
            // ones.
            foreach (var (id, node) in source.Ids) ids.TryAdd((id ^ instanceRoot) & IdMask, node);
            foreach (var (id, guid) in source.Hides) hides.TryAdd((id ^ instanceRoot) & IdMask, guid);
        }

        // A stripped component of a nested instance anchors in that instance's file, so its id is the source id XOR-masked by the instance's id.
        foreach (var (id, (fileId, reference)) in graph.Stripped)
        {
            // Only references to a nested instance that resolved count; a stripped component
            // pointing anywhere else stays unmapped.
            var node = nested.ContainsKey(reference) ? ids.GetValueOrDefault((fileId ^ reference) & IdMask) : null;
            if (node is not null) ids[id] = node;
        }

        foreach (var (transform, (gameObject, father, _)) in graph.Transforms)
        {
            // A Transform id maps to the same node as its GameObject so that father references and
            // child lists, which name Transforms, resolve to nodes.
            if (ids.TryGetValue(gameObject, out var node)) ids.TryAdd(transform, node);
        }

        // Guard against a second root, a node placed twice or a cycle; a node whose parent is unknown is kept aside.
        Node? root = null;
        HashSet<Node> placed = [];
        List<Node> unplaced = [];
        bool TryPlace(long fatherTransform, Node node)
        {
            // A node reached a second time refuses the whole prefab rather than being moved.
            if (!placed.Add(node)) return false;
            if (fatherTransform == 0)
            {
                if (root is not null) return false;
                root = node;
                return true;
            }
            // A father that never resolved leaves the node aside instead of failing; it only
            // blocks assembly later if a renderer sits under it.
            if (!ids.TryGetValue(fatherTransform, out var parent)) { unplaced.Add(node); return true; }
            // Walking up from the prospective parent finds the node itself only when attaching it
            // would close a cycle.
            for (Node? walk = parent; walk is not null; walk = walk.Parent)
                if (ReferenceEquals(walk, node)) return false;
            parent.Add(node);
            return true;
        }

        foreach (var (transform, (gameObject, father, _)) in graph.Transforms)
            if (graph.Objects.ContainsKey(gameObject) && !TryPlace(father, ids[gameObject])) return null;
        foreach (var (instanceRoot, instance) in graph.Instances)
            if (!TryPlace(instance.Parent, nested[instanceRoot])) return null;
        // A graph in which nothing has a zero father has no root and cannot be assembled.
        if (root is null) return null;

        // Stores the parent's children in the authored Transform order, with any the list omits kept after them.
        void AttachChildren(Node parent, IReadOnlyList<long> children)
        {
            // Child ids that resolve to no node, or to a node placed under another parent, are
            // dropped, so a stale list cannot move nodes between parents.
            var listed = children.Select(c => ids.GetValueOrDefault(c)).OfType<Node>().Where(parent.Children.Contains).ToList();
            var rest = parent.Children.Where(c => !listed.Contains(c)).ToList();
            parent.Children.Clear();
            parent.Children.AddRange(listed.Concat(rest));
        }

        foreach (var (transform, (gameObject, _, children)) in graph.Transforms)
        {
            // Nodes grafted from a nested instance keep the child order their own file gave them.
            if (ids.TryGetValue(gameObject, out var parent) && graph.Objects.ContainsKey(gameObject))
                AttachChildren(parent, children);
        }

        foreach (var renderer in graph.RendererOwners)
        {
            // A renderer whose owner is unknown refuses the prefab, since the rendered paths would
            // otherwise be incomplete.
            if (!ids.TryGetValue(renderer, out var owner)) return null;
            owner.Renderer = true;
        }

        // A particle system whose owner is not in the hierarchy leaves the effects uncounted.
        foreach (var owner in graph.EffectOwners)
        {
            if (ids.TryGetValue(owner, out var node)) node.Effect = true;
            else effects = true;
        }

        // Renderers set aside outside the tree refuse the prefab; effects set aside only mark
        // effects as uncounted.
        return !unplaced.Any(n => Has(n, x => x.Renderer)) ? new Built(root, ids, hides, effects || unplaced.Any(n => Has(n, x => x.Effect))) : null;
    }

    /// <summary>
    /// Whether a node anywhere in the subtree matches.
    /// </summary>
    private static bool Has(Node node, Func<Node, bool> match)
    {
        HashSet<Node> seen = [];
        Stack<Node> stack = [];
        stack.Push(node);
        while (stack.TryPop(out var current))
        {
            if (match(current)) return true;
            // The seen set stops a node shared by two parents from being pushed twice.
            foreach (var child in current.Children.Where(seen.Add)) stack.Push(child);
        }
        return false;
    }

    /// <summary>
    /// Applies an instance's overrides to the structure of its source; an instance that removes components, or whose overrides cannot be
    /// applied, is refused.
    /// </summary>
    private static bool Override(PrefabGraphInstance instance, Built source)
    {
        // Removed components cannot be reflected in this structure, so such an instance is refused
        // outright.
        if (instance.RemovesComponents) return false;
        foreach (var target in instance.RemovedObjects)
        {
            // Removing the source root, or an object the source does not know, cannot be applied.
            if (!source.Ids.TryGetValue(target, out var node) || node.Parent is not { } parent) return false;
            parent.Children.Remove(node);
        }

        foreach (var modification in instance.Modifications)
        {
            // An override aimed at another file than the instance's source is refused rather than
            // misapplied.
            if (!string.Equals(modification.TargetGuid, instance.SourceGuid, StringComparison.OrdinalIgnoreCase)) return false;
            var node = source.Ids.GetValueOrDefault(modification.TargetId);
            // A rename needs a known target; every other property on a known node is read as its
            // active flag, with "0" meaning off.
            if (modification.Property == "m_Name") { if (node is null) return false; node.Name = modification.Value; continue; }
            if (node is not null) { node.Active = modification.Value != "0"; continue; }
            // An override on an object outside the known hierarchy is tracked beside it as a hide.
            if (modification.Value == "0") source.Hides.TryAdd(modification.TargetId, TELNELIN.Core.Wardrobe.ColorwaySiblings.UnplacedHide($"{modification.TargetGuid}:{modification.TargetId}"));
            else source.Hides.Remove(modification.TargetId);
        }
        return true;
    }

    /// <summary>
    /// Every renderer below <paramref name="node"/>, as its path from it with its authored active flag, and the count of effects on nodes that
    /// are no renderer; <c>false</c> when the hierarchy repeats a node or runs too deep.
    /// </summary>
    private static bool Collect(Node node, string path, List<(string Path, bool Active)> renderers, ref int effects, HashSet<Node> seen, int depth)
    {
        // Depth and seen guard each assembled tree; a node met twice fails the whole read rather
        // than being listed again.
        if (depth > MaxHierarchyDepth || !seen.Add(node)) return false;
        if (node.Renderer) renderers.Add((path, node.Active));
        else if (node.Effect) effects++;
        Dictionary<string, int> counts = new(StringComparer.Ordinal);
        foreach (var child in node.Children)
        {
            // Siblings with the same name are numbered from 1 in child order, so the second "Mesh"
            // gets index 2 in its segment.
            counts[child.Name] = counts.GetValueOrDefault(child.Name) + 1;
            var segment = TELNELIN.Core.Domain.SceneRootPaths.Segment(child.Name, counts[child.Name]);
            // The root contributes no segment; paths start at its children.
            if (!Collect(child, path.Length == 0 ? segment : path + "/" + segment, renderers, ref effects, seen, depth + 1)) return false;
        }
        return true;
    }
}
