using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MelriLia.GTP.Gantt_WindowsStore_XamlTypeInfo
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks","4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class XamlTypeInfoProvider
    {
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByType(Type type)
        {
            global::Windows.UI.Xaml.Markup.IXamlType xamlType;
            if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
            {
                return xamlType;
            }
            int typeIndex = LookupTypeIndexByType(type);
            if(typeIndex != -1)
            {
                xamlType = CreateXamlType(typeIndex);
            }
            if(xamlType != null)
            {
                _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                _xamlTypeCacheByType.Add(xamlType.UnderlyingType,xamlType);
            }
            return xamlType;
        }

        
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
             if (string.IsNullOrEmpty(typeName))
            {
                 return null;
             }
            global::Windows.UI.Xaml.Markup.IXamlType xamlType;
            if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
            {
                return xamlType;
             }
            int typeIndex = LookupTypeIndexByName(typeName);
            if (typeIndex != -1)
            {
                xamlType = CreateXamlType(typeIndex);
             }
            if (xamlType != null)
            {
                _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
            }
            return xamlType;
        }


        public global::Windows.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
             }
            global::Windows.UI.Xaml.Markup.IXamlMember xamlMember;
            if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
            {
                return xamlMember;
            }
            xamlMember = CreateXamlMember(longMemberName);
            if (xamlMember != null)
            {
                _xamlMembers.Add(longMemberName, xamlMember);
            }

            return xamlMember;
        }

        Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlType> _xamlTypeCacheByName = new Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlType>();
        Dictionary<Type, global::Windows.UI.Xaml.Markup.IXamlType> _xamlTypeCacheByType = new Dictionary<Type, global::Windows.UI.Xaml.Markup.IXamlType>();        
        Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlMember> _xamlMembers = new Dictionary<string, global::Windows.UI.Xaml.Markup.IXamlMember>();

        string[] _typeNameTable = null;
        Type[] _typeTable = null;

        void InitTypeTables()
        {
            _typeNameTable = new string[20];
            
            _typeNameTable[0] = "MelriLia.GTP.EditableGridCellWindowsStore";
            _typeNameTable[1] = "Windows.UI.Xaml.Controls.UserControl";
            _typeNameTable[2] = "String";
            _typeNameTable[3] = "Windows.UI.Xaml.Style";
            _typeNameTable[4] = "Windows.UI.Xaml.Controls.TextBlock";
            _typeNameTable[5] = "Windows.UI.Xaml.Controls.TextBox";
            _typeNameTable[6] = "Boolean";
            _typeNameTable[7] = "MelriLia.GTP.GanttRowCanvas";
            _typeNameTable[8] = "Windows.UI.Xaml.Controls.Canvas";
            _typeNameTable[9] = "Windows.UI.Xaml.Controls.Panel";
            _typeNameTable[10] = "MelriLia.GTP.GanttRow";
            _typeNameTable[11] = "Windows.UI.Xaml.Controls.ListBox";
            _typeNameTable[12] = "Windows.UI.Xaml.Controls.ItemsControl";
            _typeNameTable[13] = "MelriLia.GTP.GanttRowItem";
            _typeNameTable[14] = "Windows.UI.Xaml.Controls.ListBoxItem";
            _typeNameTable[15] = "Windows.UI.Xaml.Controls.ContentControl";
            _typeNameTable[16] = "MelriLia.GTP.TimeItem";
            _typeNameTable[17] = "Object";
            _typeNameTable[18] = "MelriLia.GTP.TimeItemLinkCanvas";
            _typeNameTable[19] = "MelriLia.GTP.GanttXamlDefs";
            
            _typeTable = new Type[20];
            
            _typeTable[0] = typeof(global::MelriLia.GTP.EditableGridCellWindowsStore);
            _typeTable[1] = typeof(global::Windows.UI.Xaml.Controls.UserControl);
            _typeTable[2] = typeof(global::System.String);
            _typeTable[3] = typeof(global::Windows.UI.Xaml.Style);
            _typeTable[4] = typeof(global::Windows.UI.Xaml.Controls.TextBlock);
            _typeTable[5] = typeof(global::Windows.UI.Xaml.Controls.TextBox);
            _typeTable[6] = typeof(global::System.Boolean);
            _typeTable[7] = typeof(global::MelriLia.GTP.GanttRowCanvas);
            _typeTable[8] = typeof(global::Windows.UI.Xaml.Controls.Canvas);
            _typeTable[9] = typeof(global::Windows.UI.Xaml.Controls.Panel);
            _typeTable[10] = typeof(global::MelriLia.GTP.GanttRow);
            _typeTable[11] = typeof(global::Windows.UI.Xaml.Controls.ListBox);
            _typeTable[12] = typeof(global::Windows.UI.Xaml.Controls.ItemsControl);
            _typeTable[13] = typeof(global::MelriLia.GTP.GanttRowItem);
            _typeTable[14] = typeof(global::Windows.UI.Xaml.Controls.ListBoxItem);
            _typeTable[15] = typeof(global::Windows.UI.Xaml.Controls.ContentControl);
            _typeTable[16] = typeof(global::MelriLia.GTP.TimeItem);
            _typeTable[17] = typeof(global::System.Object);
            _typeTable[18] = typeof(global::MelriLia.GTP.TimeItemLinkCanvas);
            _typeTable[19] = typeof(global::MelriLia.GTP.GanttXamlDefs);
        }
        int LookupTypeIndexByName(string typeName)
        {
            if(_typeNameTable == null)
            {
                InitTypeTables();
            }
            for(int i=0; i<_typeNameTable.Length; i++)
            {
                if(0 == string.CompareOrdinal(_typeNameTable[i],typeName))
                {
                    return i;
                }
            }
            return -1;
        }
        int LookupTypeIndexByType(Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i = 0; i < _typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }
        object Activate_0_EditableGridCellWindowsStore()  { return new global::MelriLia.GTP.EditableGridCellWindowsStore(); }
        object Activate_7_GanttRowCanvas()  { return new global::MelriLia.GTP.GanttRowCanvas(); }
        object Activate_10_GanttRow()  { return new global::MelriLia.GTP.GanttRow(); }
        object Activate_13_GanttRowItem()  { return new global::MelriLia.GTP.GanttRowItem(); }
        object Activate_16_TimeItem()  { return new global::MelriLia.GTP.TimeItem(); }
        object Activate_18_TimeItemLinkCanvas()  { return new global::MelriLia.GTP.TimeItemLinkCanvas(); }
        object Activate_19_GanttXamlDefs()  { return new global::MelriLia.GTP.GanttXamlDefs(); }
        global::Windows.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Windows.UI.Xaml.Markup.IXamlType xamlType = null;
            XamlUserType userType;
            string typeName = _typeNameTable[typeIndex];
            Type type = _typeTable[typeIndex];
            
            switch (typeIndex)
            {
                
                case 0:userType = new XamlUserType(this,typeName,type,GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_0_EditableGridCellWindowsStore;
                    userType.AddMemberName("Text");
                    userType.AddMemberName("StyleEdit");
                    userType.AddMemberName("StyleNonEdit");
                    userType.AddMemberName("TextBlock");
                    userType.AddMemberName("TextBox");
                    userType.AddMemberName("InEditMode");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 1:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 2:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 3:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 4:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 5:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 6:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 7:userType = new XamlUserType(this,typeName,type,GetXamlTypeByName("Windows.UI.Xaml.Controls.Canvas"));
                    userType.Activator = Activate_7_GanttRowCanvas;
                    userType.AddMemberName("GanttRow");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 8:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 9:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 10:userType = new XamlUserType(this,typeName,type,GetXamlTypeByName("Windows.UI.Xaml.Controls.ListBox"));
                    userType.SetIsReturnTypeStub();
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 11:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 12:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 13:userType = new XamlUserType(this,typeName,type,GetXamlTypeByName("Windows.UI.Xaml.Controls.ListBoxItem"));
                    userType.Activator = Activate_13_GanttRowItem;
                    userType.AddMemberName("GanttRow");
                    userType.AddMemberName("TimeItem");
                    userType.AddMemberName("Item");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 14:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 15:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 16:userType = new XamlUserType(this,typeName,type,GetXamlTypeByName("Windows.UI.Xaml.Controls.Canvas"));
                    userType.SetIsReturnTypeStub();
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 17:xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 18:userType = new XamlUserType(this,typeName,type,GetXamlTypeByName("Windows.UI.Xaml.Controls.Canvas"));
                    userType.Activator = Activate_18_TimeItemLinkCanvas;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 19:userType = new XamlUserType(this,typeName,type,GetXamlTypeByName("Windows.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_19_GanttXamlDefs;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
            }
            return xamlType;
        }

        object get_0_EditableGridCellWindowsStore_Text (object instance)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            return that.Text;
        }
        void set_0_EditableGridCellWindowsStore_Text (object instance, object Value)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            that.Text = (global::System.String)Value;
        }
        object get_1_EditableGridCellWindowsStore_StyleEdit (object instance)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            return that.StyleEdit;
        }
        void set_1_EditableGridCellWindowsStore_StyleEdit (object instance, object Value)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            that.StyleEdit = (global::Windows.UI.Xaml.Style)Value;
        }
        object get_2_EditableGridCellWindowsStore_StyleNonEdit (object instance)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            return that.StyleNonEdit;
        }
        void set_2_EditableGridCellWindowsStore_StyleNonEdit (object instance, object Value)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            that.StyleNonEdit = (global::Windows.UI.Xaml.Style)Value;
        }
        object get_3_EditableGridCellWindowsStore_TextBlock (object instance)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            return that.TextBlock;
        }
        object get_4_EditableGridCellWindowsStore_TextBox (object instance)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            return that.TextBox;
        }
        object get_5_EditableGridCellWindowsStore_InEditMode (object instance)
        {
            var that = (global::MelriLia.GTP.EditableGridCellWindowsStore)instance;
            return that.InEditMode;
        }
        object get_6_GanttRowCanvas_GanttRow (object instance)
        {
            var that = (global::MelriLia.GTP.GanttRowCanvas)instance;
            return that.GanttRow;
        }
        object get_7_GanttRowItem_GanttRow (object instance)
        {
            var that = (global::MelriLia.GTP.GanttRowItem)instance;
            return that.GanttRow;
        }
        object get_8_GanttRowItem_TimeItem (object instance)
        {
            var that = (global::MelriLia.GTP.GanttRowItem)instance;
            return that.TimeItem;
        }
        void set_8_GanttRowItem_TimeItem (object instance, object Value)
        {
            var that = (global::MelriLia.GTP.GanttRowItem)instance;
            that.TimeItem = (global::MelriLia.GTP.TimeItem)Value;
        }
        object get_9_GanttRowItem_Item (object instance)
        {
            var that = (global::MelriLia.GTP.GanttRowItem)instance;
            return that.Item;
        }

        global::Windows.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::Windows.UI.Xaml.Markup.IXamlMember xamlMember = null;
            XamlUserType userType;
            XamlMember member;
            
            switch (longMemberName)
            {
                case "MelriLia.GTP.EditableGridCellWindowsStore.Text":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.EditableGridCellWindowsStore");
                    member = new XamlMember(this,"Text","String");
                    member.SetIsDependencyProperty();
                    member.Getter = get_0_EditableGridCellWindowsStore_Text;
                    member.Setter = set_0_EditableGridCellWindowsStore_Text;
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.EditableGridCellWindowsStore.StyleEdit":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.EditableGridCellWindowsStore");
                    member = new XamlMember(this,"StyleEdit","Windows.UI.Xaml.Style");
                    member.SetIsDependencyProperty();
                    member.Getter = get_1_EditableGridCellWindowsStore_StyleEdit;
                    member.Setter = set_1_EditableGridCellWindowsStore_StyleEdit;
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.EditableGridCellWindowsStore.StyleNonEdit":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.EditableGridCellWindowsStore");
                    member = new XamlMember(this,"StyleNonEdit","Windows.UI.Xaml.Style");
                    member.SetIsDependencyProperty();
                    member.Getter = get_2_EditableGridCellWindowsStore_StyleNonEdit;
                    member.Setter = set_2_EditableGridCellWindowsStore_StyleNonEdit;
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.EditableGridCellWindowsStore.TextBlock":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.EditableGridCellWindowsStore");
                    member = new XamlMember(this,"TextBlock","Windows.UI.Xaml.Controls.TextBlock");
                    member.Getter = get_3_EditableGridCellWindowsStore_TextBlock;
                    member.SetIsReadOnly();
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.EditableGridCellWindowsStore.TextBox":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.EditableGridCellWindowsStore");
                    member = new XamlMember(this,"TextBox","Windows.UI.Xaml.Controls.TextBox");
                    member.Getter = get_4_EditableGridCellWindowsStore_TextBox;
                    member.SetIsReadOnly();
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.EditableGridCellWindowsStore.InEditMode":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.EditableGridCellWindowsStore");
                    member = new XamlMember(this,"InEditMode","Boolean");
                    member.Getter = get_5_EditableGridCellWindowsStore_InEditMode;
                    member.SetIsReadOnly();
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.GanttRowCanvas.GanttRow":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.GanttRowCanvas");
                    member = new XamlMember(this,"GanttRow","MelriLia.GTP.GanttRow");
                    member.Getter = get_6_GanttRowCanvas_GanttRow;
                    member.SetIsReadOnly();
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.GanttRowItem.GanttRow":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.GanttRowItem");
                    member = new XamlMember(this,"GanttRow","MelriLia.GTP.GanttRow");
                    member.Getter = get_7_GanttRowItem_GanttRow;
                    member.SetIsReadOnly();
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.GanttRowItem.TimeItem":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.GanttRowItem");
                    member = new XamlMember(this,"TimeItem","MelriLia.GTP.TimeItem");
                    member.Getter = get_8_GanttRowItem_TimeItem;
                    member.Setter = set_8_GanttRowItem_TimeItem;
                    xamlMember = member;
                    break;
                case "MelriLia.GTP.GanttRowItem.Item":
                    userType = (XamlUserType)GetXamlTypeByName("MelriLia.GTP.GanttRowItem");
                    member = new XamlMember(this,"Item","Object");
                    member.Getter = get_9_GanttRowItem_Item;
                    member.SetIsReadOnly();
                    xamlMember = member;
                    break;
            }
            return xamlMember;
        }
    }
}

namespace MelriLia.GTP
{
    public delegate void BeforeScaleOrSpanChangeEventHandler(object dateScaler, BeforeScaleOrSpanChangeArgs e);

    public delegate void CollisionDetectEvent(Gantt aGantt, CollisionDetectEventArgs e);

    public enum ConflictAreaUpdateKind : int
    {
        @add = 0,
        update = 1,
        @remove = 2,
    }


    public delegate void ConflictArea_Update(Gantt aGantt, ConflictArea_UpdateArgs e);

    public enum DateScalerChangeKind : int
    {
        code = 0,
        userzoom = 1,
        userpan = 2,
        animation = 3,
    }


    public enum InteractionMode : int
    {
        MoveTimeItem = 0,
        LinkCreate = 1,
        TimeItemCreate = 2,
    }

    public enum MoveState : int
    {
        none = 0,
        move = 1,
        resizee = 2,
        resizew = 3,
        linkCreate = 4,
        timeItemCreate = 5,
        linkStartReassign = 6,
        linkStopReassign = 7,
    }


    public enum RowScreenStatus : int
    {
        aboveortotheleft = 0,
        onscreen = 1,
        belowortheright = 2,
    }

    public enum TimeItemLinkStyle : int
    {
        StartToStart = 0,
        StartToStop = 1,
        StopToStart = 2,
        StopToStop = 3,
    }

    public enum AreaEnum : int
    {
        NormalFirst = 0,
        FishEye = 1,
        NormalSecond = 2,
    }

    public enum FishEyeMagnification : int
    {
        M1 = 0,
        M2 = 1,
        M3 = 2,
        M4 = 3,
        M5 = 4,
        M6 = 5,
        M7 = 6,
        M8 = 7,
        M9 = 8,
        M10 = 9,
    }

    public enum ResizingType : int
    {
        StartAndStopLocked = 0,
        StartLocked = 1,
        StopLocked = 2,
        CenterLocked = 3,
    }


    internal interface INonLinearTime
    {
        void HideHours (global::System.Int32[] hoursToHide);
        void HideDays (global::System.DayOfWeek[] daysToHide);
        global::System.Int32[] VisibleHours
        {
            get;
        }

        void ShowHours (global::System.Int32[] hoursToShow);
        void ShowDays (global::System.DayOfWeek[] daysToShow);
        global::System.DayOfWeek[] VisibleDays
        {
            get;
        }

        global::System.DateTime LowerBound
        {
            get;
            set;
        }

        global::System.DateTime UpperBound
        {
            get;
            set;
        }

        global::System.DayOfWeek StartOfWeek
        {
            get;
            set;
        }

        bool Exists (global::System.DateTime time);
    }

}
