using System;
using System.Diagnostics;

namespace MelriLia.GTP.Gantt_WindowsStore_XamlTypeInfo
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [DebuggerNonUserCode]
    internal class XamlSystemBaseType : global::Windows.UI.Xaml.Markup.IXamlType
    {
        string _fullName;
        Type _underlyingType;

        public XamlSystemBaseType(string fullName, Type underlyingType)
        {
            _fullName = fullName;
            _underlyingType = underlyingType;
        }

        public string FullName { get { return _fullName; } }

        public Type UnderlyingType
        {
            get
            {
                return _underlyingType;
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlType BaseType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlMember ContentProperty
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            throw new NotImplementedException();
        }

        public virtual bool IsArray
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsCollection
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsConstructible
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsDictionary
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsMarkupExtension
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsBindable
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsReturnTypeStub
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual bool IsLocalType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlType ItemType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual global::Windows.UI.Xaml.Markup.IXamlType KeyType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual object ActivateInstance()
        {
            throw new NotImplementedException();
        }

        public virtual void AddToMap(object instance, object key, object item)
        {
            throw new NotImplementedException();
        }

        public virtual void AddToVector(object instance, object item)
        {
            throw new NotImplementedException();
        }

        public virtual void RunInitializer()
        {
            throw new NotImplementedException();
        }

        public virtual object CreateFromString(String input)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// The public provider through which an app's XAML finds this library's types.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [DebuggerNonUserCode]
    public sealed partial class XamlMetaDataProvider : global::Windows.UI.Xaml.Markup.IXamlMetadataProvider
    {
        XamlTypeInfoProvider _provider = new XamlTypeInfoProvider();

        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlType(Type type)
        {
            return _provider.GetXamlTypeByType(type);
        }

        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            return _provider.GetXamlTypeByName(fullName);
        }

        public global::Windows.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new global::Windows.UI.Xaml.Markup.XmlnsDefinition[0];
        }
    }

    internal delegate object Activator();
    internal delegate object Getter(object instance);
    internal delegate void Setter(object instance, object value);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [DebuggerNonUserCode]
    internal class XamlUserType : XamlSystemBaseType
    {
        XamlTypeInfoProvider _provider;
        global::Windows.UI.Xaml.Markup.IXamlType _baseType;
        bool _isReturnTypeStub;
        bool _isLocalType;
        System.Collections.Generic.List<string> _memberNames = new System.Collections.Generic.List<string>();

        public XamlUserType(XamlTypeInfoProvider provider, string fullName, Type fullType, global::Windows.UI.Xaml.Markup.IXamlType baseType)
            :base(fullName, fullType)
        {
            _provider = provider;
            _baseType = baseType;
        }

        public Activator Activator { get; set; }

        public override global::Windows.UI.Xaml.Markup.IXamlType BaseType { get { return _baseType; } }
        public override global::Windows.UI.Xaml.Markup.IXamlMember ContentProperty { get { return null; } }
        public override bool IsArray { get { return false; } }
        public override bool IsCollection { get { return false; } }
        public override bool IsConstructible { get { return Activator != null; } }
        public override bool IsDictionary { get { return false; } }
        public override bool IsMarkupExtension { get { return false; } }
        public override bool IsBindable { get { return false; } }
        public override bool IsReturnTypeStub { get { return _isReturnTypeStub; } }
        public override bool IsLocalType { get { return _isLocalType; } }
        public override global::Windows.UI.Xaml.Markup.IXamlType ItemType { get { return null; } }
        public override global::Windows.UI.Xaml.Markup.IXamlType KeyType { get { return null; } }

        /// <summary>
        /// A member of this type by its short name; members the type does not declare come from
        /// its base type.
        /// </summary>
        public override global::Windows.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            if (_memberNames.Contains(name))
                return _provider.GetMemberByLongName(FullName + "." + name);
            XamlUserType baseUserType = _baseType as XamlUserType;
            return baseUserType == null ? null : baseUserType.GetMember(name);
        }

        public override object ActivateInstance()
        {
            return Activator();
        }

        public override void RunInitializer()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(UnderlyingType.TypeHandle);
        }

        public void AddMemberName(string shortName)
        {
            _memberNames.Add(shortName);
        }

        public void SetIsReturnTypeStub()
        {
            _isReturnTypeStub = true;
        }

        public void SetIsLocalType()
        {
            _isLocalType = true;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [DebuggerNonUserCode]
    internal class XamlMember : global::Windows.UI.Xaml.Markup.IXamlMember
    {
        XamlTypeInfoProvider _provider;
        string _name;
        string _typeName;
        bool _isDependencyProperty;
        bool _isReadOnly;

        public XamlMember(XamlTypeInfoProvider provider, string name, string typeName)
        {
            _provider = provider;
            _name = name;
            _typeName = typeName;
        }

        public string Name { get { return _name; } }

        public global::Windows.UI.Xaml.Markup.IXamlType Type
        {
            get { return _provider.GetXamlTypeByName(_typeName); }
        }

        public global::Windows.UI.Xaml.Markup.IXamlType TargetType { get { return null; } }
        public bool IsAttachable { get { return false; } }
        public bool IsDependencyProperty { get { return _isDependencyProperty; } }
        public bool IsReadOnly { get { return _isReadOnly; } }

        public Getter Getter { get; set; }
        public Setter Setter { get; set; }

        public void SetIsDependencyProperty()
        {
            _isDependencyProperty = true;
        }

        public void SetIsReadOnly()
        {
            _isReadOnly = true;
        }

        public object GetValue(object instance)
        {
            if (Getter == null)
                throw new InvalidOperationException("GetValue");
            return Getter(instance);
        }

        public void SetValue(object instance, object value)
        {
            if (Setter == null)
                throw new InvalidOperationException("SetValue");
            Setter(instance, value);
        }
    }
}
