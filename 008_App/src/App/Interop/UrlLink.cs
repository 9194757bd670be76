namespace App.Interop {
  using System;
  using System.ComponentModel;
  using System.Runtime.InteropServices;
  using System.Security;
  using LogicNP.ShellObjects;
  
  [Description("Create and manipulate internet shortcut (*.url) files.")]
  [Designer("LogicNP.ShellObjects.Design.UrlLinkDesigner, LogicNP.ShellObjects.Design")]
  public class UrlLink : Component {
    private IContainer components;
    private bool isLoaded;
    private string description;
    private short hotkey;
    private string iconPath;
    private int iconIndex;
    private int show;
    private string workingDirectory;
    private string whatsNew;
    private string author;
    private string comment;
    private string url;
    private License licenseObject;
    
    // Constructors
    public UrlLink() {  
      this.InitializeComponent();
      this.InitializeVars();
    }
    
    public UrlLink(IContainer container) {
      container.Add(this);
      this.InitializeComponent();
      this.InitializeVars();
    }
    
    [Description("Gets or sets the url that the url link points to.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Url {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.url;
      }
      set {
        this.url = value;
      }
    }
    
    [Description("Gets or sets the path of the icon for the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string IconPath {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.iconPath;
      }

      set {
        this.iconPath = value;
      }
    }
    
    [Description("Gets or sets the index of the icon in the icon file for the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int IconIndex {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.iconIndex;
      }

      set {
        this.iconIndex = value;
      }
    }
    
    [Description("Gets or sets the working directory for the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string WorkingDirectory {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.workingDirectory;
      }

      set {
        this.workingDirectory = value;
      }
    }

    [Description("Gets or sets the WhatsNew text for the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string WhatsNew {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.whatsNew;
      }
    }

    [Description("Gets or sets the author of the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Author {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.author;
      }
    }

    [Description("Gets or sets comments associated with the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Comments {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.comment;
      }
    }

    [Description("Gets or sets the hot key for the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Hotkey Hotkey {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return (Hotkey)this.hotkey;
      }

      set {
        this.hotkey = (short)value;
      }
    }

    [Description("Gets or sets the show command for the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ShowCommand ShowCommand {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return (ShowCommand)this.show;
      }

      set {
        this.show = (int)value;
      }
    }

    [Description("Gets or sets the description for the url link.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Description {
      get {
        if (!this.isLoaded)
          throw new InvalidOperationException(StringTable.Get(7963));
        return this.description;
      }

      set {
        this.description = value;
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (this.components != null) 
        {
          this.components.Dispose();
        }
        
        if (this.licenseObject != null)
        {
          this.licenseObject.Dispose();
          this.licenseObject = null;
        }
      }
      
      base.Dispose(disposing);
    }
    
    private void InitializeComponent() {
    }
    
    private unsafe int GetValue(INativeStream propertyStorage, int pid, ref string value) {
      TaggedHandle* propSpec = stackalloc TaggedHandle[1];
      propSpec->Tag = 1;
      propSpec->Handle = new IntPtr(pid);
      
      ComVariant* propVariant = stackalloc ComVariant[1];
      int hr = propertyStorage.ReadMultiple(1, new IntPtr(propSpec), new IntPtr(propVariant));
    
      if (NativeMethods.IsNonNegative(hr)) {
        if (propVariant->ptr != IntPtr.Zero)
          value = Marshal.PtrToStringUni(propVariant->ptr);
      }
    
      NativeMethods.PropVariantClear(new IntPtr(propVariant));
    
      return hr;
    }
    
    private unsafe int GetValue(INativeStream propertyStorage, int pid, ref short value) {
      TaggedHandle* propSpec = stackalloc TaggedHandle[1];
      propSpec->Tag = 1;
      propSpec->Handle = new IntPtr(pid);
      
      ComVariant* propVariant = stackalloc ComVariant[1];
      int hr = propertyStorage.ReadMultiple(1, new IntPtr(propSpec), new IntPtr(propVariant));
    
      if (NativeMethods.IsNonNegative(hr))
        value = (short)(int)propVariant->ptr;
    
      NativeMethods.PropVariantClear(new IntPtr(propVariant));
    
      return hr;
    }
    
    private unsafe int GetValue(INativeStream propertyStorage, int pid, ref int value) {
      TaggedHandle* propSpec = stackalloc TaggedHandle[1];
      propSpec->Tag = 1;
      propSpec->Handle = new IntPtr(pid);
      
      ComVariant* propVariant = stackalloc ComVariant[1];
      int hr = propertyStorage.ReadMultiple(1, new IntPtr(propSpec), new IntPtr(propVariant));
    
      if (NativeMethods.IsNonNegative(hr))
        value = (int)propVariant->ptr;
      
      NativeMethods.PropVariantClear(new IntPtr(propVariant));

      return hr;
    }

    private void InitializeVars() {
      this.isLoaded = false;
      this.author = String.Empty;
      this.comment = String.Empty;
      this.hotkey = 0;
      this.description = String.Empty;
      this.iconIndex = 0;
      this.iconPath = String.Empty;
      this.url = String.Empty;
      this.show = 1;
      this.workingDirectory = String.Empty;
      this.whatsNew = String.Empty;
    }

    private bool LoadInternal(string path) {
      IComObject shortcutObject = null;
      IFileLoader persistFile = null;
      IFileResolver setStorage = null;
      INativeStream propertyStorage = null;
      
      try {
        this.InitializeVars();
      
        shortcutObject = new ShellLinkObject() as IComObject;
        
        if (shortcutObject == null)
          return false;
          
        persistFile = shortcutObject as IFileLoader;
        
        if (persistFile == null)
          return false;
        
        int hr = persistFile.Load(path, 0);
        
        if (!NativeMethods.IsNonNegative(hr))
          return false;
        
        setStorage = shortcutObject as IFileResolver;
        
        if (setStorage == null)
          return false;
        
        hr = setStorage.Open(ref NativeMethods.ComGuidB, 0, out propertyStorage);
    
        if (!NativeMethods.IsNonNegative(hr))
          return false;

        hr = this.GetValue(propertyStorage, 2, ref this.url);
        hr = this.GetValue(propertyStorage, 5, ref this.workingDirectory);
        hr = this.GetValue(propertyStorage, 6, ref this.hotkey);
        hr = this.GetValue(propertyStorage, 7, ref this.show);
        hr = this.GetValue(propertyStorage, 8, ref this.iconIndex);
        hr = this.GetValue(propertyStorage, 9, ref this.iconPath);
        hr = this.GetValue(propertyStorage, 10, ref this.whatsNew);
        hr = this.GetValue(propertyStorage, 11, ref this.author);
        hr = this.GetValue(propertyStorage, 12, ref this.description);
        hr = this.GetValue(propertyStorage, 13, ref this.comment);
        
        this.isLoaded = true;

        return true;
      }
      finally {
        setStorage = null;
        propertyStorage = null;
        shortcutObject = null;
        persistFile = null;
      }
    }

    private bool SaveInternal(string path) {
      if (this.url == String.Empty)
        throw new InvalidOperationException(StringTable.Get(10314));

      int hr = 0;
      
      IComObject shortcutObject = null;
      IFileLoader persistFile = null;
      INativeCollection2 urlLocator = null;
      
      try {
        ShellLinkObject internetShortcut = new ShellLinkObject();
        shortcutObject = internetShortcut as IComObject;
        
        if (shortcutObject == null)
          return false;

        urlLocator = shortcutObject as INativeCollection2;

        if (urlLocator == null)
          return false;

        hr = urlLocator.SetPath(this.url);
        urlLocator.SetIconLocation(this.iconPath, this.iconIndex);
        hr = urlLocator.SetDescription(this.description);
        hr = urlLocator.SetShowCmd(this.show);
        hr = urlLocator.SetWorkingDirectory(this.workingDirectory);
        hr = urlLocator.SetHotkey(this.hotkey);
        urlLocator = null;
        
        persistFile = shortcutObject as IFileLoader;
        
        if (persistFile == null)
          return false;

        hr = persistFile.Save(path, true);
        persistFile.SaveCompleted(path);

        if (!NativeMethods.IsNonNegative(hr))
          return false;

        return true;
      }
      finally {
        persistFile = null;
        shortcutObject = null;
      }
    }

    public bool LoadFrom(string path) {
      TrialLicenseProvider.CheckTrial(typeof(UrlLink), 10);
      
      return this.LoadInternal(path);
    }

    public bool SaveTo(string path) {
      TrialLicenseProvider.CheckTrial(typeof(UrlLink), 10);

      return this.SaveInternal(path);
    }
    
    public void Reset() {
      this.InitializeVars();
    }
  } // UrlLink
} // App.Interop
