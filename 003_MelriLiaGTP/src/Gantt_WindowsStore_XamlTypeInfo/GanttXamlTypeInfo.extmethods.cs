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
}
