/*
 * Answers the XAML runtime's type and member questions for the App. The App builds one
 * XamlMetaDataProvider on first use and forwards every lookup to it, which forwards to a
 * XamlTypeInfoProvider. That provider resolves types by CLR type or by name and caches each
 * answer, null included, under one lock. The App's own types become XamlUserType, which reads its
 * abilities from the CLR type by reflection, and primitives become XamlSystemBaseType; any other
 * type goes to the other providers. Members are found by "TypeFullName.MemberName" and come back
 * as XamlMember, whose accessor delegates are filled in after construction.
 */
#pragma warning disable 1591

using System.Collections;
using System.ComponentModel;
using System.Reflection;
using Microsoft.UI.Xaml.Markup;

namespace TELNELIN.App
{
    /// <summary>The application answers the XAML runtime's type questions through the App's type info.</summary>
    public partial class App
    {
        /// <summary>
        /// Stays null until the first type question arrives; after that the same provider, and so
        /// the same caches, answer every later lookup.
        /// </summary>
        private TELNELIN_App_XamlTypeInfo.XamlMetaDataProvider? _appProvider;

        private TELNELIN_App_XamlTypeInfo.XamlMetaDataProvider AppProvider => _appProvider ??= new();

        public IXamlType GetXamlType(Type type) => AppProvider.GetXamlType(type);

        public IXamlType GetXamlType(string fullName) => AppProvider.GetXamlType(fullName);

        public XmlnsDefinition[] GetXmlnsDefinitions() => AppProvider.GetXmlnsDefinitions();
    }
}

namespace TELNELIN.App.TELNELIN_App_XamlTypeInfo
{
    /// <summary>The App's XAML metadata: its own types and the members its markup sets.</summary>
    public sealed class XamlMetaDataProvider : IXamlMetadataProvider
    {
        /// <summary>
        /// Each metadata provider owns its own type info provider, so its caches are not shared
        /// with any other instance.
        /// </summary>
        private readonly XamlTypeInfoProvider _provider = new();

        public IXamlType GetXamlType(Type type) => _provider.GetXamlTypeByType(type);

        public IXamlType GetXamlType(string fullName) => _provider.GetXamlTypeByName(fullName);

        /// <summary>
        /// No xmlns mappings are declared; an empty array is returned rather than null.
        /// </summary>
        public XmlnsDefinition[] GetXmlnsDefinitions() => [];
    }

    /// <summary>
    /// Looks types and members up by name and caches them. The members come from the member table
    /// (<see cref="CreateXamlMember"/>); a type is read from its CLR type. Types the App does not own go
    /// to the framework's own providers.
    /// </summary>
    internal partial class XamlTypeInfoProvider
    {
        /// <summary>The framework library types whose members the App's markup sets, kept as the App's.</summary>
        private static readonly HashSet<string> LibraryTypes = new(StringComparer.Ordinal)
        {
            "Microsoft.UI.Xaml.Controls.Expander", "Microsoft.UI.Xaml.Controls.InfoBar",
            "Microsoft.UI.Xaml.Controls.ItemsRepeater", "Microsoft.UI.Xaml.Controls.NumberBox",
            "Microsoft.UI.Xaml.Controls.ProgressBar", "Microsoft.UI.Xaml.Controls.ProgressRing",
            "Microsoft.UI.Xaml.Controls.RadioButtons", "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem",
            "Microsoft.UI.Xaml.Controls.SplitButton", "Microsoft.UI.Xaml.Controls.TeachingTip",
            "Microsoft.UI.Xaml.Controls.TreeView", "Microsoft.UI.Xaml.Controls.TreeViewNode",
            "Microsoft.UI.Xaml.Controls.XamlControlsResources", "Microsoft.UI.Xaml.CornerRadius",
            "Microsoft.UI.Xaml.Media.RadialGradientBrush", "Microsoft.UI.Xaml.Thickness",
        };

        /// <summary>The primitive names the member table uses for member types.</summary>
        private static readonly Dictionary<string, Type> SystemTypes = new(StringComparer.Ordinal)
        {
            ["Boolean"] = typeof(bool), ["Double"] = typeof(double), ["Int32"] = typeof(int),
            ["Object"] = typeof(object), ["String"] = typeof(string), ["Guid"] = typeof(Guid),
        };

        /// <summary>
        /// Guards the three caches only. It is held for the dictionary read and for the write, not
        /// while a type is built, so two threads asking at once may each build an entry, and the
        /// later write is the one kept.
        /// </summary>
        private readonly Lock _gate = new();
        /// <summary>
        /// Null answers are cached as well, so a name that resolved to nothing is not searched for
        /// again.
        /// </summary>
        private readonly Dictionary<string, IXamlType?> _typesByName = new(StringComparer.Ordinal);
        private readonly Dictionary<Type, IXamlType?> _typesByType = new();
        private readonly Dictionary<string, IXamlMember?> _members = new(StringComparer.Ordinal);
        private List<IXamlMetadataProvider>? _otherProviders;

        public IXamlType GetXamlTypeByType(Type type)
        {
            lock (_gate)
            {
                if (_typesByType.TryGetValue(type, out var known)) return known!;
            }
            // An App-owned type is tried first; the other providers are asked only when
            // CreateXamlType refuses the type.
            var created = CreateXamlType(type) ?? CheckOtherMetadataProvidersForType(type);
            lock (_gate)
            {
                _typesByType[type] = created;
            }
            return created!;
        }

        public IXamlType GetXamlTypeByName(string typeName)
        {
            // A null or empty name returns null at once and is never cached.
            if (string.IsNullOrEmpty(typeName)) return null!;
            lock (_gate)
            {
                if (_typesByName.TryGetValue(typeName, out var known)) return known!;
            }
            IXamlType? created;
            // The keys are short names, so "Int32" becomes a XamlSystemBaseType over int without
            // any assembly search, while "System.Int32" is not a key and goes through FindType
            // instead.
            if (SystemTypes.TryGetValue(typeName, out var system))
                created = new XamlSystemBaseType(typeName, system);
            else
                created = (FindType(typeName) is { } type ? CreateXamlType(type) : null) ?? CheckOtherMetadataProvidersForName(typeName);
            lock (_gate)
            {
                _typesByName[typeName] = created;
            }
            return created!;
        }

        /// <summary>
        /// The key is the declaring type's full name, a dot, and the member name, as
        /// XamlUserType.GetMember builds it. A null result is cached too, which lets GetMember move
        /// on to the base type.
        /// </summary>
        public IXamlMember GetMemberByLongName(string longMemberName)
        {
            lock (_gate)
            {
                if (_members.TryGetValue(longMemberName, out var known)) return known!;
            }
            var created = CreateXamlMember(longMemberName);
            lock (_gate)
            {
                _members[longMemberName] = created;
            }
            return created!;
        }

        /// <summary>The App's own types, the program's other parts, and the library types above.</summary>
        private XamlUserType? CreateXamlType(Type type)
        {
            // FullName is null for generic type parameters, and such types are refused.
            var name = type.FullName;
            // A type counts as the App's when it is in the App's assembly, its name starts with
            // "TELNELIN.", or it is listed in LibraryTypes. A framework control that is not listed
            // returns null here, so the other providers answer for it.
            if (name is null
                || !(type.Assembly == typeof(App).Assembly || name.StartsWith("TELNELIN.", StringComparison.Ordinal) || LibraryTypes.Contains(name)))
                return null;
            // The base is resolved through the cached lookup, so the chain is built one level at a
            // time and stops at object and ValueType. A framework base class that is not owned
            // here takes the other providers' answer.
            var baseType = type.BaseType is { } b && b != typeof(object) && b != typeof(ValueType) ? GetXamlTypeByType(b) : null;
            return new XamlUserType(this, name, type, baseType);
        }

        /// <summary>
        /// The App's assembly is searched first, then the WinUI controls assembly, then every
        /// loaded assembly; the first match wins, and a name found nowhere gives null.
        /// </summary>
        private static Type? FindType(string typeName) =>
            typeof(App).Assembly.GetType(typeName)
            ?? typeof(Microsoft.UI.Xaml.Controls.Control).Assembly.GetType(typeName)
            ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t is not null);
    }

    /// <summary>A type known by name only: the primitives, and what no provider owns.</summary>
    internal class XamlSystemBaseType : IXamlType
    {
        public XamlSystemBaseType(string fullName, Type? underlyingType)
        {
            FullName = fullName;
            UnderlyingType = underlyingType!;
        }

        public string FullName { get; }
        public Type UnderlyingType { get; }
        /// <summary>
        /// By default a type has no base, no members and no content property, and activating it or
        /// creating it from a string throws NotSupportedException naming the type.
        /// </summary>
        public virtual IXamlType BaseType => null!;
        public virtual IXamlType BoxedType => null!;
        public virtual IXamlMember ContentProperty => null!;
        public virtual bool IsArray => false;
        public virtual bool IsBindable => false;
        public virtual bool IsCollection => false;
        public virtual bool IsConstructible => false;
        public virtual bool IsDictionary => false;
        public virtual bool IsMarkupExtension => false;
        public virtual IXamlType ItemType => null!;
        public virtual IXamlType KeyType => null!;
        public virtual object ActivateInstance() => throw new NotSupportedException(FullName);
        public virtual void AddToMap(object instance, object key, object value) => throw new NotSupportedException(FullName);
        public virtual void AddToVector(object instance, object value) => throw new NotSupportedException(FullName);
        public virtual object CreateFromString(string value) => throw new NotSupportedException(FullName);
        public virtual IXamlMember GetMember(string name) => null!;
        public virtual void RunInitializer() { }
    }

    /// <summary>One of the App's types, read from its CLR type; its members come from the member table.</summary>
    internal sealed class XamlUserType : XamlSystemBaseType
    {
        private readonly XamlTypeInfoProvider _provider;
        private readonly IXamlType? _baseType;

        public XamlUserType(XamlTypeInfoProvider provider, string fullName, Type type, IXamlType? baseType)
            : base(fullName, type)
        {
            _provider = provider;
            _baseType = baseType;
        }

        public override IXamlType BaseType => _baseType!;

        /// <summary>
        /// The attribute is searched up the inheritance chain. Its name goes through GetMember, so
        /// a name missing from the member table gives null.
        /// </summary>
        public override IXamlMember ContentProperty =>
            UnderlyingType.GetCustomAttribute<ContentPropertyAttribute>(inherit: true) is { Name: { } name } ? GetMember(name) : null!;

        /// <summary>
        /// A type is bindable when it raises property changes or carries the Bindable attribute,
        /// declared on it or inherited.
        /// </summary>
        public override bool IsBindable =>
            typeof(INotifyPropertyChanged).IsAssignableFrom(UnderlyingType) || UnderlyingType.IsDefined(typeof(Microsoft.UI.Xaml.Data.BindableAttribute), true);

        public override bool IsCollection => typeof(IList).IsAssignableFrom(UnderlyingType);

        /// <summary>
        /// GetConstructor with no parameter types finds only a public parameterless constructor,
        /// which matches what Activator.CreateInstance needs in ActivateInstance; value types
        /// always have one.
        /// </summary>
        public override bool IsConstructible =>
            !UnderlyingType.IsAbstract && (UnderlyingType.IsValueType || UnderlyingType.GetConstructor(Type.EmptyTypes) is not null);

        public override bool IsDictionary => typeof(IDictionary).IsAssignableFrom(UnderlyingType);

        public override bool IsMarkupExtension => typeof(MarkupExtension).IsAssignableFrom(UnderlyingType);

        public override object ActivateInstance() => Activator.CreateInstance(UnderlyingType)!;

        /// <summary>
        /// The instance is cast directly, so one that is not an IDictionary (or, below, an IList)
        /// throws InvalidCastException.
        /// </summary>
        public override void AddToMap(object instance, object key, object value) => ((IDictionary)instance).Add(key, value);

        public override void AddToVector(object instance, object value) => ((IList)instance).Add(value);

        /// <summary>
        /// Enum text is parsed without regard to case, so "visible" and "Visible" give the same
        /// value; every other type throws.
        /// </summary>
        public override object CreateFromString(string value) =>
            UnderlyingType.IsEnum ? Enum.Parse(UnderlyingType, value, ignoreCase: true) : throw new NotSupportedException(FullName);

        /// <summary>
        /// The type's own entry is tried first, then the base type with the same short name, which
        /// repeats up the chain. For example, Derived.Foo missing leads to Base.Foo.
        /// </summary>
        public override IXamlMember GetMember(string name) =>
            _provider.GetMemberByLongName(FullName + "." + name) ?? _baseType?.GetMember(name)!;

        /// <summary>
        /// Runs the type's static constructor; the runtime runs it at most once, so later calls do
        /// nothing.
        /// </summary>
        public override void RunInitializer() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(UnderlyingType.TypeHandle);
    }

    /// <summary>One member the App's markup sets or binds: its accessors come from the member table.</summary>
    internal sealed class XamlMember : IXamlMember
    {
        private readonly XamlTypeInfoProvider _provider;
        private readonly string _typeName;
        /// <summary>
        /// Set after construction for attachable members. Until it is set, TargetType passes null,
        /// and the name lookup returns null for it.
        /// </summary>
        private string? _targetTypeName;

        public XamlMember(XamlTypeInfoProvider provider, string name, string typeName)
        {
            _provider = provider;
            Name = name;
            _typeName = typeName;
        }

        public string Name { get; }
        /// <summary>
        /// Both delegates may be left unset; GetValue and SetValue then throw
        /// InvalidOperationException naming the member.
        /// </summary>
        public Func<object, object>? Getter { get; set; }
        public Action<object, object>? Setter { get; set; }
        public bool IsAttachable { get; private set; }
        public bool IsDependencyProperty { get; private set; }
        public bool IsReadOnly { get; private set; }
        public IXamlType TargetType => _provider.GetXamlTypeByName(_targetTypeName!);
        /// <summary>
        /// Resolved again on each read through the provider's name cache; "String", for example,
        /// gives the primitive type over string.
        /// </summary>
        public IXamlType Type => _provider.GetXamlTypeByName(_typeName);

        /// <summary>
        /// These setters can only turn a flag on; nothing here turns it off again.
        /// </summary>
        public void SetTargetTypeName(string targetTypeName) => _targetTypeName = targetTypeName;
        public void SetIsAttachable() => IsAttachable = true;
        public void SetIsDependencyProperty() => IsDependencyProperty = true;
        public void SetIsReadOnly() => IsReadOnly = true;

        public object GetValue(object instance) =>
            Getter is { } get ? get(instance) : throw new InvalidOperationException("GetValue: " + Name);

        public void SetValue(object instance, object value)
        {
            if (Setter is not { } set) throw new InvalidOperationException("SetValue: " + Name);
            set(instance, value);
        }
    }
}
