/*
 * Models one machining feature on a profile. From a named parameter list it builds a flat outline
 * for its type, extrudes that outline downward by Depth into a CAD part shown under a master scene
 * node, and turns the same outline into a list of C_GObject path pieces, shrunk by the tool radius
 * and ordered by direction. ListOfParameters is the shared state: Draw adopts a list, GetFace and
 * the Do* builders read it through GetParameter, and Move and Rotate write the rounded position
 * and angle back into it. Each Extrude or Select call replaces the part, the model and myRoot, and
 * detaches the previous node from the master root first. A Group holds clones of other preforms
 * under its own node and skips drawing. The static members map type names, check parameter limits,
 * build parameter lists with display names and tooltips, and set the anchor from a profile.
 */
using cadex;
using MyCAM.Classes;
using MyCAM.MyCAD;
using MyCAM.Optimizers.Anchors;
using MyCAM.Output;
using MyCAM.Settings;
using MyCAM.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MyCAM.Draw.Preforms;

public class C_Preform : C_Draw {
  /// <summary>
  /// Entries are looked up by name, not position. When a name appears twice, GetParameter and
  /// ChangeParameter both act on the first match only.
  /// </summary>
  public List<Parameter> ListOfParameters { get; set; } = new();
  public List<C_Layer> ListOfLayers { get; set; } = new();
  public C_Anchor myAnchor { get; set; } = new();
  /// <summary>
  /// Only the group constructor fills this list. Select forwards to these members instead of
  /// redrawing a group.
  /// </summary>
  public List<C_Preform> ListOfPreforms { get; set; } = new();

  public int Index { get; set; } = -1;
  /// <summary>
  /// Chooses the edge order and arc direction in every Process* path builder, and is passed to the
  /// imported drawing's Process call.
  /// </summary>
  public bool IsClockWise { get; set; } = false;
  public bool StopBefore { get; set; } = false;
  public bool StopAfter { get; set; } = false;
  /// <summary>
  /// When true, Move and GetNode place the node at LengthTable minus X. The stored X parameter
  /// keeps the unmirrored value.
  /// </summary>
  public bool IsRightSide { get; set; } = false;


  /// <summary>
  /// For imported preforms this holds the file name as given. Name strips its extension, and
  /// FileName returns it unchanged.
  /// </summary>
  private string _name = "No Imported";
  private TypeOfPreform _type;
  private C_Program.TypeOfImage _image;
  private bool _viewreferences = false;
  private bool _visibility = true;

  // Group
  public C_Preform(ModelPrs_SceneNode aRoot, List<C_Preform> Preforms) {

    // The group gets a new node of its own under the master root. Its members are cloned beneath
    // that node rather than moved.
    myMasterRoot = aRoot;
    myRoot = new ModelPrs_SceneNode();
    myAssembly = new ModelData_Assembly();
    // Each clone takes the group node as its master root, so its scene node hangs under the group.
    // Its part is also added to the group's assembly, which becomes the model root used for the
    // bounding box.
    foreach (C_Preform i in Preforms) {
      C_Preform aPreform = i.Clone(myRoot);
      myAssembly.AddInstance(aPreform.myPart);
      ListOfPreforms.Add(aPreform);
    }
    myMasterRoot.AddChildNode(myRoot);
    myModel = new ModelData_Model();
    myModel.AddRoot(myAssembly);

    ModelAlgo_BoundingBox.Compute(myModel, myBox);

    // A group carries only a position. It has no Angle or Depth, so Rotate and the Depth
    // write-back do nothing on it.
    ListOfParameters.Add(new Parameter("X", 0, "-"));
    ListOfParameters.Add(new Parameter("Y", 0, "-"));
    ListOfParameters.Add(new Parameter("Z", 0, "-"));
    _type = TypeOfPreform.Group;
    _image = C_Program.TypeOfImage.Matrix;

    myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_Global);
  }

  // Imported
  public C_Preform(ModelPrs_SceneNode aRoot, C_Drawing aDrawing, string Filename = "Preform", bool isrightside = false) {

    // The file name is stored before Draw runs, and _type is set to Imported, so GetFace routes to
    // DoImported with the given drawing.
    _name = Filename;
    _type = TypeOfPreform.Imported;
    _image = C_Program.TypeOfImage.Figure;

    IsRightSide = isrightside;
    myMasterRoot = aRoot;
    myDrawing = aDrawing;

    // Default set for imported outlines. The depth starts at 6 and all offsets start at 0; a later
    // Draw with another list replaces the whole set.
    List<Parameter> list = new List<Parameter>
    {
      new Parameter("Angle", 0, "-"),
      new Parameter("Depth", 6, "-"),
      new Parameter("X", 0, "-"),
      new Parameter("Y", 0, "-"),
      new Parameter("Z", 0, "-")
    };

    this.Draw(list);
  }


  /// <summary>
  /// Builds a parametric preform. The type picks the preview image, and Draw then adopts the given
  /// list as ListOfParameters. Slot, KeySlot and Hole fall to the Figure image.
  /// </summary>
  public C_Preform(ModelPrs_SceneNode root, TypeOfPreform type, List<Parameter> list) {
    myMasterRoot = root;
    _type = type;
    switch (type) {
      case TypeOfPreform.Circle:
        _image = C_Program.TypeOfImage.Cilinder;
        break;
      case TypeOfPreform.Rectangle:
        _image = C_Program.TypeOfImage.Cuboide;
        break;
      case TypeOfPreform.SideMilling:
        _image = C_Program.TypeOfImage.Cuboide;
        break;
      default:
        _image = C_Program.TypeOfImage.Figure;
        break;
    }

    this.Draw(list);
  }



  /// <summary>
  /// Only the group constructor assigns this. Single preforms leave it null and keep their geometry
  /// in myPart and myModel.
  /// </summary>
  public ModelData_Assembly myAssembly { get; set; }
  /// <summary>
  /// Move deletes and clears this reference once the new Y is not InRange of its position with 0.1.
  /// ViewReferences skips it while null.
  /// </summary>
  public C_Reference? YRef {
    get;
    set;
  }
  public C_Reference? ZRef {
    get;
    set;
  }

  public C_CustomTool? myTool {
    get;
    set;
  }

  /// <summary>
  /// Imported preforms show their file name without the extension. KeySlot and SideMilling use
  /// spaced translation keys, and every other type translates its enum name, for example "Circle".
  /// </summary>
  public string Name {
    get {
      switch (_type) {
        case TypeOfPreform.Imported: return System.IO.Path.GetFileNameWithoutExtension(_name);
        case TypeOfPreform.KeySlot: return ElvoVan.Translations.Languages.GetTranslation("Key slot");
        case TypeOfPreform.SideMilling: return ElvoVan.Translations.Languages.GetTranslation("Side milling");
      }


      return ElvoVan.Translations.Languages.GetTranslation(_type.ToString());
    }
  }

  public string FileName {
    get { return _name; }
  }

  public TypeOfPreform Type {
    get { return _type; }
  }

  public C_Program.TypeOfImage Image {
    get { return _image; }
  }

  /// <summary>
  /// Setting true applies VM_Node and false applies VM_SubTree to the current myRoot. Extrude and
  /// Select build a new myRoot, and this mode is not reapplied to it there.
  /// </summary>
  public bool Visibility {
    get {
      return _visibility;
    }
    set {
      _visibility = value;
      if (_visibility) {
        myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_Node);
      } else {
        myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_SubTree);
      }
    }
  }

  /// <summary>
  /// The flag is stored even when neither reference exists. Only non-null references receive it.
  /// </summary>
  public bool ViewReferences {
    get { return _viewreferences; }
    set {
      _viewreferences = value;
      if (YRef != null) YRef.Visibility = value;
      if (ZRef != null) ZRef.Visibility = value;
    }
  }

  /// <summary>
  /// Returns the first entry with the name, or def when none exists. For example,
  /// GetParameter("Rotation") on a Circle returns 0 because CreateParameters gives circles no
  /// Rotation.
  /// </summary>
  public double GetParameter(string name, double def = 0) {
    if (ListOfParameters.Exists(x => x.Name == name)) {
      return ListOfParameters.First(x => x.Name == name).Value;
    } else {
      return def;
    }
  }

  /// <summary>
  /// Unknown names are ignored without error. On a group, Rotate's write to "Angle" therefore does
  /// nothing.
  /// </summary>
  public void ChangeParameter(string name, double value) {
    if (ListOfParameters.Exists(x => x.Name == name)) {
      ListOfParameters.First(x => x.Name == name).Value = value;
    }
  }

  /// <summary>
  /// Redraws from the list already held. Edits made through ChangeParameter or directly on the
  /// entries take effect here.
  /// </summary>
  public void Refresh() {
    this.Draw(ListOfParameters);
  }

  /// <summary>
  /// Groups return before the list is adopted, so their parameters and nodes stay as the
  /// constructor left them.
  /// </summary>
  public void Draw(List<Parameter> list) {

    if (Type == TypeOfPreform.Group) {
      return;
    }

    // The caller's list object itself is kept. Later changes to it by the caller show up in this
    // preform's parameters.
    ListOfParameters = list;

    // The outline must be built after the list is assigned, because every Do* builder reads its
    // sizes through GetParameter.
    myFace = GetFace();
    double Angle = GetParameter("Angle", 0);
    double Depth = GetParameter("Depth", 0);
    double X = GetParameter("X", 0);
    double Y = GetParameter("Y", 0);
    double Z = GetParameter("Z", 0);

    // Extrusion comes first because it creates the new myRoot. Move then rounds X, Y and Z to two
    // decimals, writes them back and positions the node, and Rotate turns it by the stored angle.
    Extrude(Depth);
    Move(X, Y, Z);
    Rotate(Angle);

    // Layers refresh after the geometry and position are final, and each layer receives this
    // preform.
    foreach (C_Layer item in ListOfLayers) {
      item.Refresh(this);
    }

    myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_Global);
  }

  /// <summary>
  /// The outline face is extruded along negative Z by Depth, so the solid runs from z = 0 down to z
  /// = −Depth. For example, a Depth of 6 gives a solid from 0 to −6.
  /// </summary>
  public void Extrude(double Depth) {
    ModelData_Shape shape = ModelAlgo_BRepFeatures.CreateExtrusion(myFace, new ModelData_Vector(0, 0, -Depth));
    ModelData_Body body = ModelData_Body.Create(shape);
    ModelData_BRepRepresentation rep = SetAppearance(body, EnumAppearance.Preform);
    myPart = new ModelData_Part(rep);

    // root node
    myModel = new ModelData_Model();
    // A new model is built around the new part each time, so GetNode always reflects the latest
    // extrusion.
    myModel.AddRoot(myPart);
    // The old node is detached before the replacement is added. Without this step the scene would
    // keep one stale copy per redraw.
    if (myRoot != null) {
      myMasterRoot.RemoveChildNode(myRoot);
    }

    // representations
    ModelPrs_SceneNodeFactory factory = new ModelPrs_SceneNodeFactory();
    // The part node gets a child node for its BRep, and the direction cone is added as a second
    // child below.
    myRoot = factory.CreateNode(myPart);
    ModelData_BRepRepresentation brep = myPart.BRepRepresentation();
    ModelPrs_SceneNode node = factory.CreateNode(brep);
    myRoot.AddChildNode(node);

    // direction cone
    ModelData_Axis2Placement ax = new();
    // A full-revolution cone at the default placement, with the sizes 0.7, 2.1 and 3. It moves and
    // rotates with the part because it shares myRoot.
    ModelData_Solid cone = ModelAlgo_TopoPrimitives.CreateCone(ax, 0.7, 2.1, 3, Math.PI * 2);
    body = ModelData_Body.Create(cone);
    rep = SetAppearance(body, EnumAppearance.Direction);
    ModelData_Part part = new ModelData_Part(rep);
    ModelPrs_SceneNode node0 = factory.CreateNode(part);
    brep = part.BRepRepresentation();
    node = factory.CreateNode(brep);
    node0.AddChildNode(node);
    myRoot.AddChildNode(node0);

    // Side milling adds a second cone. Its offsets are half the Width and half the Depth, with
    // GetCathetos splitting half the Width for the rotation. list[0] becomes the x offset and
    // list[1] replaces the across offset.
    if (Type == TypeOfPreform.SideMilling) {
      double Rotate = GetParameter("Rotation", 0);
      double dx = 0;
      double X = GetParameter("Width", 0) / 2;
      double Y = GetParameter("Depth", 0) / 2;
      List<double> list = C_Calculate.GetCathetos(Rotate, X);
      dx = list[0];
      X = list[1];

      // Y is turned 180 degrees about X, which gives −Y, and then by Rotation degrees about Z.
      // With Rotation 0 the second cone points along −Y from (dx, −Width/2, −Depth/2).
      ModelData_Direction dir = ModelData_Direction.YDir();
      dir.Rotate(ModelData_Axis1Placement.OX(), C_Calculate.DegreesToRadians(180));
      dir.Rotate(ModelData_Axis1Placement.OZ(), C_Calculate.DegreesToRadians(Rotate));
      ax = new ModelData_Axis2Placement(new ModelData_Point(dx, -X, -Y), dir, ModelData_Direction.ZDir());
      cone = ModelAlgo_TopoPrimitives.CreateCone(ax, 0.7, 2.1, 3, Math.PI * 2);
      body = ModelData_Body.Create(cone);
      rep = SetAppearance(body, EnumAppearance.Direction);
      part = new ModelData_Part(rep);
      node0 = factory.CreateNode(part);
      brep = part.BRepRepresentation();
      node = factory.CreateNode(brep);
      node0.AddChildNode(node);
      myRoot.AddChildNode(node0);
    }

    myMasterRoot.AddChildNode(myRoot);

    // Writes the Depth used back into the list. This is a no-op for names the list lacks, as with
    // any ChangeParameter call.
    ChangeParameter("Depth", Depth);

  }

  /// <summary>
  /// The value −9999 means "keep the source value". Any other X, Y, Z or Rotation replaces the
  /// matching entry in a fresh copy of the parameter list.
  /// </summary>
  public C_Preform Clone(ModelPrs_SceneNode MasterRoot, double X = -9999, double Y = -9999, double Z = -9999, double Rotation = -9999) {
    List<Parameter> list = new();
    // Entries are rebuilt with "-" as the display name, so the copy does not share Parameter
    // objects with the source.
    foreach (Parameter i in ListOfParameters) {
      list.Add(new Parameter(i.Name, i.Value, "-"));
    }

    if (X != -9999) {
      list.FirstOrDefault(x => x.Name == "X").Value = X;
    }
    if (Y != -9999) {
      list.FirstOrDefault(x => x.Name == "Y").Value = Y;
    }
    if (Z != -9999) {
      list.FirstOrDefault(x => x.Name == "Z").Value = Z;
    }
    // Rotation is only overridden when the type has a Rotation entry. Circles, holes and imported
    // preforms keep their list unchanged.
    if (Rotation != -9999 & list.FirstOrDefault(x => x.Name == "Rotation") != null) {
      list.FirstOrDefault(x => x.Name == "Rotation").Value = Rotation;
    }


    C_Preform aPreform;
    // An imported clone gets the same drawing object and file name, and starts with the
    // constructor's default list. The Draw call below then replaces that list with the copied one.
    switch (_type) {
      case TypeOfPreform.Imported:
        aPreform = new C_Preform(MasterRoot, myDrawing, _name, false);
        break;
      default:
        aPreform = new C_Preform(MasterRoot, _type, list);
        break;
    }
    if (myTool != null) {
      aPreform.myTool = myTool.Clone();
    }
    aPreform.IsRightSide = IsRightSide;

    // Drawing again with the copied list applies the overrides. For parametric types, which the
    // constructor already drew, this is a second draw.
    aPreform.Draw(list);

    // These flags are copied after the Draw call above, so that draw ran while the clone's
    // IsClockWise was still false.
    aPreform.IsClockWise = IsClockWise;
    aPreform.StopBefore = StopBefore;
    aPreform.StopAfter = StopAfter;
    // The anchor type, position and length are copied. The last argument is passed as false
    // whatever the source preform's side is.
    aPreform.myAnchor.Set(myAnchor.Type, myAnchor.Position, myAnchor.Length, false);
    return aPreform;
  }

  /// <summary>
  /// Builds a separate scene graph from the current model, with BRep only, and does not attach it
  /// to the master root. The caller owns the returned node.
  /// </summary>
  public ModelPrs_SceneNode GetNode() {
    ModelPrs_SceneNodeFactory factory = new ModelPrs_SceneNodeFactory();
    ModelPrs_SceneNode node1 = factory.CreateGraph(myModel, ModelData_RepresentationMask.ModelData_RM_BRep);

    // POSITION
    ModelData_Transformation trans = node1.Transformation();
    // On the right side X is measured from the table end. For example, with LengthTable 6000 and X
    // 100 the translation x is 5900.
    if (IsRightSide) {
      trans.SetTranslationPart(C_MachineSettings.Current.LengthTable - GetParameter("X", 0), GetParameter("Y", 0), GetParameter("Z", 0));
    } else {
      trans.SetTranslationPart(GetParameter("X", 0), GetParameter("Y", 0), GetParameter("Z", 0));
    }
    node1.SetTransformation(trans);
    // ROTATE
    double rot = C_Calculate.DegreesToRadians(-GetParameter("Angle", 0));
    ModelData_Transformation trans2 = node1.Transformation();
    trans2.SetRotation(ModelData_Axis1Placement.OX(), rot);
    double times = 0;
    double m00 = 0;
    double m01 = 0;
    double m02 = 0;
    double m10 = 0;
    double m11 = 0;
    double m12 = 0;
    double m20 = 0;
    double m21 = 0;
    double m22 = 0;
    // The rotation matrix and its leading factor are read out of trans2. They are written into
    // trans3, a copy of the node transformation that already carries the translation set above, so
    // position and rotation end up combined.
    trans2.RotationPart(ref times, ref m00, ref m01, ref m02, ref m10, ref m11, ref m12, ref m20, ref m21, ref m22);
    ModelData_Transformation trans3 = node1.Transformation();
    trans3.SetRotationPart(times, m00, m01, m02, m10, m11, m12, m20, m21, m22);
    node1.SetTransformation(trans3);
    return node1;
  }

  /// <summary>
  /// The angle is stored first, then the node is turned by its negative about X. GetNode uses the
  /// same sign, so both views agree.
  /// </summary>
  public void Rotate(double Angle) {
    ChangeParameter("Angle", Angle);
    BaseRotate(Axis.X, -Angle);
  }

  /// <summary>
  /// Values are rounded to two decimals before they are stored. For example, 12.3456 becomes 12.35,
  /// and the rounded values are what the anchor, the references and BaseMove receive.
  /// </summary>
  public void Move(double sX = 0, double sY = 0, double sZ = 0) {
    double sX2 = Math.Round(sX, 2);
    double sY2 = Math.Round(sY, 2);
    double sZ2 = Math.Round(sZ, 2);
    ChangeParameter("X", sX2);
    ChangeParameter("Y", sY2);
    ChangeParameter("Z", sZ2);

    // The anchor gets the side-relative X. The IsRightSide flag tells it which end the value is
    // measured from.
    myAnchor.SetPosition(sX2, IsRightSide);

    // A reference is deleted and cleared once the new Y no longer lies within 0.1 of its position
    // by InRange. The same rule applies to Z below.
    if (YRef != null) {
      if (!YRef.Position.InRange(sY2, 0.1)) {
        YRef.Delete();
        YRef = null;
      }
    }
    if (ZRef != null) {
      if (!ZRef.Position.InRange(sZ2, 0.1)) {
        ZRef.Delete();
        ZRef = null;
      }
    }

    // Only the value passed to BaseMove is mirrored. The X parameter and the anchor keep the
    // side-relative coordinate.
    if (IsRightSide) {
      sX2 = C_MachineSettings.Current.LengthTable - sX2;
    }
    BaseMove(sX2, sY2, sZ2);
  }


  /// <summary>
  /// A group forwards the selection to each member. Other types rebuild the part with the Selected
  /// or Preform appearance, because the appearance is fixed when the body is created.
  /// </summary>
  public void Select(bool IsSelected) {

    if (_type == TypeOfPreform.Group) {
      foreach (C_Preform item in ListOfPreforms) {
        item.Select(IsSelected);
      }
      return;
    }

    // DO FACE
    double Depth = GetParameter("Depth", 0);
    double Angle = GetParameter("Angle", 0);
    double X = GetParameter("X", 0);
    double Y = GetParameter("Y", 0);
    double Z = GetParameter("Z", 0);
    myFace = GetFace();

    ModelData_Shape shape = ModelAlgo_BRepFeatures.CreateExtrusion(myFace, new ModelData_Vector(0, 0, -Depth));

    ModelData_Body body = ModelData_Body.Create(shape);
    ModelData_BRepRepresentation rep;
    if (IsSelected) {
      rep = SetAppearance(body, EnumAppearance.Selected);
    } else {
      rep = SetAppearance(body, EnumAppearance.Preform);
    }

    myPart = new ModelData_Part(rep);
    // root node
    myModel = new ModelData_Model();
    myModel.AddRoot(myPart);
    if (myRoot != null) {
      myMasterRoot.RemoveChildNode(myRoot);
    }

    // representations
    ModelPrs_SceneNodeFactory factory = new ModelPrs_SceneNodeFactory();
    myRoot = factory.CreateNode(myPart);
    ModelData_BRepRepresentation brep = myPart.BRepRepresentation();
    ModelPrs_SceneNode node = factory.CreateNode(brep);
    myRoot.AddChildNode(node);

    // direction cone
    ModelData_Solid cone = ModelAlgo_TopoPrimitives.CreateCone(0.7, 2.1, 3, Math.PI * 2);
    // Unlike Extrude, this rebuild adds only the default-placed cone. The second side-milling cone
    // is not recreated here.
    body = ModelData_Body.Create(cone);
    rep = SetAppearance(body, EnumAppearance.Direction);
    ModelData_Part part = new ModelData_Part(rep);
    ModelPrs_SceneNode node0 = factory.CreateNode(part);
    brep = part.BRepRepresentation();
    node = factory.CreateNode(brep);
    node0.AddChildNode(node);
    myRoot.AddChildNode(node0);
    myMasterRoot.AddChildNode(myRoot);

    // Move and Rotate run again on the new node, so a selected preform stays where it was drawn.
    Move(X, Y, Z);
    Rotate(Angle);
    myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_Global);
    // References are shown exactly while the preform is selected, through ViewReferences, which
    // skips null references.
    if (IsSelected) {
      ViewReferences = true;
    } else {
      ViewReferences = false;
    }

    // Layers receive the selection state so they can match the preform's highlight.
    foreach (C_Layer item in ListOfLayers) {
      item.Refresh(this, IsSelected);
    }
  }


  /// <summary>
  /// Each type has its own outline builder. Group and Null return null, so Draw and Select must not
  /// reach this for those types.
  /// </summary>
  public ModelData_Face GetFace() {
    switch (_type) {
      case TypeOfPreform.Imported:
        return DoImported();
      case TypeOfPreform.Circle:
        return DoCircle();
      case TypeOfPreform.Rectangle:
        return DoRectangle();
      case TypeOfPreform.KeySlot:
        return DoKeySlot();
      case TypeOfPreform.Slot:
        return DoSlot();
      case TypeOfPreform.Hole:
        return DoHole();
      case TypeOfPreform.SideMilling:
        return DoSideMilling();
    }
    return null;
  }

  /// <summary>
  /// The tool radius is half the tool's "Diameter", or 0 without a tool. Side milling reads
  /// CutDiameter from the tool itself, holes ignore the radius, and any other type gets an empty
  /// list.
  /// </summary>
  public List<C_GObject> GetGObjects() {
    double ToolRadius = 0;
    if (myTool != null) {
      ToolRadius = myTool.Tool.GetParameter("Diameter", 0) / 2;
    }

    switch (Type) {
      case TypeOfPreform.KeySlot:
        return ProcessKeySlot(ToolRadius);
      case TypeOfPreform.Slot:
        return ProcessSlot(ToolRadius);
      case TypeOfPreform.Hole:
        return ProcessHole();
      case TypeOfPreform.Circle:
        return ProcessCircle(ToolRadius);
      case TypeOfPreform.Rectangle:
        return ProcessRectangle(ToolRadius);
      case TypeOfPreform.SideMilling:
        return ProcessSideMilling(myTool.Tool);
      case TypeOfPreform.Imported:
        return ProcessImported(ToolRadius);
    }

    return new List<C_GObject>();
  }

  /// <summary>
  /// The outline is a large circle at the origin and a small circle whose centre lies Length −
  /// (MaRadius + MiRadius) along local X, joined by two lines at ±MiRadius. For example, MaDiameter
  /// 10, MiDiameter 6 and Length 30 give radii 5 and 3 and a centre distance of 22.
  /// </summary>
  private ModelData_Face DoKeySlot(bool Mirror = false) {
    double MaRadius = GetParameter("MaDiameter", 0) / 2;
    double MiRadius = GetParameter("MiDiameter", 0) / 2;
    double Length = GetParameter("Length", 0) - (MaRadius + MiRadius);
    double Rotation = GetParameter("Rotation", 0);
    // This is the angle at which the half-width line meets the large circle. In the example
    // asin(3/5) ≈ 0.6435 rad, so the large arc skips ±0.6435 around local +X, and MidX =
    // 5·cos(0.6435) = 4.
    double MaAngle = Math.Asin(MiRadius / MaRadius);

    double MaAngle0 = MaAngle;
    double MaAngle1 = Math.PI * 2 - MaAngle;

    double MidX = MaRadius * Math.Cos(MaAngle);
    double MidY = MiRadius;
    // The straight sides run from MidX to the small circle's centre. In the example that is 22 − 4
    // = 18.
    double LineLength = Length - MidX;


    ModelData_Wire wire = new ModelData_Wire(Circle(0, 0, MaRadius, MaAngle0, MaAngle1, Rotation));
    wire.Append(Circle(Length, 0, MiRadius, GetRad(0.75), GetRad(1.25), Rotation));
    wire.Append(Line(MidX, MidY, LineLength, Axis.X, true, Rotation));
    wire.Append(Line(Length, -MidY, LineLength, Axis.X, false, Rotation));
    ModelData_Plane pl = new ModelData_Plane(new ModelData_Axis3Placement());
    ModelData_Face face = new ModelData_Face(pl);
    face.Append(wire);
    return face;
  }

  private List<C_GObject> ProcessKeySlot(double ToolRadius) {
    double MaRadius = GetParameter("MaDiameter", 0) / 2;
    double MiRadius = GetParameter("MiDiameter", 0) / 2;
    // These are the radii shrunk by the tool radius. Length still uses the unshrunk radii, so the
    // arc centres stay fixed.
    double MaPathRadius = MaRadius - ToolRadius;
    // With a tool radius of 2 in the 10/6 example, the path radii are 3 and 1 while the centre
    // distance stays 22.
    double MiPathRadius = MiRadius - ToolRadius;
    double Length = GetParameter("Length", 0) - (MaRadius + MiRadius);
    double Rotation = GetParameter("Rotation", 0);

    // A tool exactly as wide as the small diameter gives a zero path radius. It is replaced by
    // 0.05 so the arc and the asin below stay defined.
    if (MiPathRadius == 0) {
      MiPathRadius = 0.05;
    }
    // The meeting angle is recomputed from the path radii so the path lines touch the shrunk large
    // arc. In the example asin(1/3) ≈ 0.3398 rad.
    double MaAngle = Math.Asin(MiPathRadius / MaPathRadius);
    double MaAngle0 = MaAngle;
    double MaAngle1 = Math.PI * 2 - MaAngle;
    // As in DoKeySlot, MidX is the x coordinate along the slot and MidY is the half-width.
    double MidX = MaPathRadius * Math.Cos(MaAngle);
    double MidY = MiPathRadius;
    double LineLength = Length - MidX;

    ModelData_Edge L1;
    ModelData_Edge L2;
    ModelData_Edge L3;
    ModelData_Edge L4;

    // Clockwise order is top line, small arc, bottom line, large arc. Counter-clockwise uses the
    // lines on the opposite sides and reversed circles, so the path is traversed the other way.
    if (IsClockWise) {
      // CW
      L1 = Line(MidX, MidY, LineLength, Axis.X, true, Rotation);
      L2 = Circle(Length, 0, MiPathRadius, GetRad(0.75), GetRad(1.25), Rotation);
      L3 = Line(Length, -MidY, LineLength, Axis.X, false, Rotation);
      L4 = Circle(0, 0, MaPathRadius, MaAngle0, MaAngle1, Rotation);
    } else {
      // CCW
      L1 = Line(MidX, -MidY, LineLength, Axis.X, true, Rotation);
      L2 = Circle(Length, 0, MiPathRadius, GetRad(0.75), GetRad(1.25), Rotation, true);
      L3 = Line(Length, MidY, LineLength, Axis.X, false, Rotation);
      L4 = Circle(0, 0, MaPathRadius, MaAngle0, MaAngle1, Rotation, true);
    }

    List<C_GObject> list = new();
    // The small arc's centre is rotated about the origin to match the rotated edges. The large
    // arc's centre is the origin, which rotation leaves in place.
    double px = GetCirclePosition(Length, 0, Rotation)[0];
    double py = GetCirclePosition(Length, 0, Rotation)[1];
    list.AddRange(C_GObject.LineToGObject(L1));
    list.AddRange(C_GObject.ArcToGObject(L2, px, py, IsClockWise));
    list.AddRange(C_GObject.LineToGObject(L3));
    list.AddRange(C_GObject.ArcToGObject(L4, 0, 0, IsClockWise));

    return list;
  }


  /// <summary>
  /// Length minus Diameter is the straight part between the two arc centres, which sit at
  /// ±SubLength on local X. For example, Diameter 8 and Length 30 give radius 4, a straight part of
  /// 22 and centres at ±11.
  /// </summary>
  private ModelData_Face DoSlot() {
    double Diameter = GetParameter("Diameter", 0);
    double Radius = Diameter / 2;
    double Length = GetParameter("Length", 0) - Diameter;
    double Rotation = GetParameter("Rotation", 0);
    double SubLength = Length / 2;

    ModelData_Wire wire = new ModelData_Wire(Line(-SubLength, Radius, Length, Axis.X, true, Rotation));
    wire.Append(Circle(SubLength, 0, Radius, GetRad(0.75), GetRad(1.25), Rotation));
    wire.Append(Line(SubLength, -Radius, Length, Axis.X, false, Rotation));
    wire.Append(Circle(-SubLength, 0, Radius, GetRad(0.25), GetRad(0.75), Rotation));
    ModelData_Plane pl = new ModelData_Plane(new ModelData_Axis3Placement());
    ModelData_Face face = new ModelData_Face(pl);
    face.Append(wire);
    return face;
  }

  /// <summary>
  /// Only the radius shrinks by the tool radius. The centres and straight length come from the full
  /// diameter, so the path stays centred on the slot.
  /// </summary>
  private List<C_GObject> ProcessSlot(double ToolRadius) {
    double Diameter = GetParameter("Diameter", 0);
    double Radius = Diameter / 2 - ToolRadius;
    double Length = GetParameter("Length", 0) - Diameter;
    double Rotation = GetParameter("Rotation", 0);
    double SubLength = Length / 2;

    // When the tool is as wide as the slot or wider, the radius falls to 0.01. For example,
    // Diameter 8 with tool radius 4 gives 0 and becomes 0.01.
    if (Radius <= 0) {
      Radius = 0.01;
    }

    ModelData_Edge L1;
    ModelData_Edge L2;
    ModelData_Edge L3;
    ModelData_Edge L4;

    List<C_GObject> list = new();
    if (IsClockWise) {
      // CW
      L1 = Line(-SubLength, Radius, Length, Axis.X, true, Rotation);
      L2 = Circle(SubLength, 0, Radius, GetRad(0.75), GetRad(1.25), Rotation);
      L3 = Line(SubLength, -Radius, Length, Axis.X, false, Rotation);
      L4 = Circle(-SubLength, 0, Radius, GetRad(0.25), GetRad(0.75), Rotation);
      // Arc centres are rotated by the same Rotation as the edges, through GetCirclePosition.
      double px1 = GetCirclePosition(SubLength, 0, Rotation)[0];
      double py1 = GetCirclePosition(SubLength, 0, Rotation)[1];
      double px2 = GetCirclePosition(-SubLength, 0, Rotation)[0];
      double py2 = GetCirclePosition(-SubLength, 0, Rotation)[1];
      list.AddRange(C_GObject.LineToGObject(L1));
      list.AddRange(C_GObject.ArcToGObject(L2, px1, py1, IsClockWise));
      list.AddRange(C_GObject.LineToGObject(L3));
      list.AddRange(C_GObject.ArcToGObject(L4, px2, py2, IsClockWise));
    } else {
      // CCW
      L1 = Circle(-SubLength, 0, Radius, GetRad(0.25), GetRad(0.75), Rotation, true);
      L2 = Line(-SubLength, -Radius, Length, Axis.X, true, Rotation);
      L3 = Circle(SubLength, 0, Radius, GetRad(0.75), GetRad(1.25), Rotation, true);
      L4 = Line(SubLength, Radius, Length, Axis.X, false, Rotation);
      double px1 = GetCirclePosition(-SubLength, 0, Rotation)[0];
      double py1 = GetCirclePosition(-SubLength, 0, Rotation)[1];
      double px2 = GetCirclePosition(SubLength, 0, Rotation)[0];
      double py2 = GetCirclePosition(SubLength, 0, Rotation)[1];
      list.AddRange(C_GObject.ArcToGObject(L1, px1, py1, IsClockWise));
      list.AddRange(C_GObject.LineToGObject(L2));
      list.AddRange(C_GObject.ArcToGObject(L3, px2, py2, IsClockWise));
      list.AddRange(C_GObject.LineToGObject(L4));
    }

    return list;
  }


  /// <summary>
  /// The hole outline is a circle at the origin sized by the tool's "Diameter". It falls back to 3
  /// when there is no tool, so the drawn hole matches the cutter.
  /// </summary>
  private ModelData_Face DoHole() {
    double Diameter = 3;
    if (myTool != null && myTool.Tool != null) {
      Diameter = myTool.Tool.ListOfParameters.FirstOrDefault(x => x.Name == "Diameter").Value;
    }
    ModelData_Axis2Placement ax2 = new ModelData_Axis2Placement();
    ModelData_Circle c = new ModelData_Circle(ax2, Diameter / 2);
    ModelData_Edge edge = new ModelData_Edge(c);
    ModelData_Wire wire = new ModelData_Wire(edge);
    ModelData_Plane pl = new ModelData_Plane(new(ax2));
    ModelData_Face face = new ModelData_Face(pl);
    face.Append(wire);
    return face;
  }

  /// <summary>
  /// A hole path is a single point at the local origin, whatever the tool or depth.
  /// </summary>
  private List<C_GObject> ProcessHole() {
    return new List<C_GObject>
    {
      new C_GObject(0, 0),
    };
  }

  /// <summary>
  /// The full-circle outline is centred at the origin. It needs no Rotation because a circle is
  /// unchanged by turning.
  /// </summary>
  private ModelData_Face DoCircle() {
    double Diameter = GetParameter("Diameter", 0);
    double Radius = Diameter / 2;
    ModelData_Axis2Placement ax2 = new ModelData_Axis2Placement();
    ModelData_Circle c = new ModelData_Circle(ax2, Radius);
    ModelData_Edge edge = new ModelData_Edge(c);
    ModelData_Wire wire = new ModelData_Wire(edge);
    ModelData_Plane pl = new ModelData_Plane(new(ax2));
    ModelData_Face face = new ModelData_Face(pl);
    face.Append(wire);
    return face;
  }

  /// <summary>
  /// The radius shrinks by the tool radius, down to at least 0.01, and is negated for clockwise so
  /// the start point lies on the other side. For example, Diameter 20 with tool radius 3 gives a
  /// start at (7, 0), or (−7, 0) when clockwise.
  /// </summary>
  private List<C_GObject> ProcessCircle(double ToolRadius) {
    double Radius = GetParameter("Diameter", 0) / 2;
    Radius -= ToolRadius;
    if (Radius <= 0) {
      Radius = 0.01;
    }
    if (IsClockWise) {
      Radius = -Radius;
    }
    return new List<C_GObject>
    {
      new C_GObject(Radius, 0),
      new C_GObject(Radius, 0, 0, 0, IsClockWise, 5),
    };
  }


  /// <summary>
  /// Height runs along local X and Width along local Y, both centred on the origin. For example,
  /// Height 40 and Width 20 give corners at (±20, ±10) before Rotation turns the outline about the
  /// origin.
  /// </summary>
  private ModelData_Face DoRectangle() {
    double Width = GetParameter("Width", 0);
    double Height = GetParameter("Height", 0);
    double Rotation = GetParameter("Rotation", 0);
    double SubWidth = Width / 2;
    double SubHeight = Height / 2;

    ModelData_Wire wire = new ModelData_Wire(Line(-SubHeight, SubWidth, Height, Axis.X, true, Rotation));
    wire.Append(Line(SubHeight, SubWidth, Width, Axis.Y, false, Rotation));
    wire.Append(Line(SubHeight, -SubWidth, Height, Axis.X, false, Rotation));
    wire.Append(Line(-SubHeight, -SubWidth, Width, Axis.Y, true, Rotation));
    ModelData_Plane pl = new ModelData_Plane(new ModelData_Axis3Placement());
    ModelData_Face face = new ModelData_Face(pl);
    face.Append(wire);
    return face;
  }

  /// <summary>
  /// Each side loses a full tool diameter, two radii, so the path stays inside the outline. Sizes
  /// at or below 0 become 0.02, giving half-sizes of 0.01; for example, Width 20 with tool radius 5
  /// gives 10.
  /// </summary>
  private List<C_GObject> ProcessRectangle(double ToolRadius) {
    double Width = GetParameter("Width", 0) - ToolRadius * 2;
    double Height = GetParameter("Height", 0) - ToolRadius * 2;
    double Rotation = GetParameter("Rotation", 0);
    if (Width <= 0) {
      Width = 0.02;
    }
    if (Height <= 0) {
      Height = 0.02;
    }
    double SubWidth = Width / 2;
    double SubHeight = Height / 2;

    ModelData_Edge L1;
    ModelData_Edge L2;
    ModelData_Edge L3;
    ModelData_Edge L4;

    // Clockwise runs top, right side, bottom, left side. Counter-clockwise starts at the left side
    // and goes the other way round.
    if (IsClockWise) {
      L1 = Line(-SubHeight, SubWidth, Height, Axis.X, true, Rotation);
      L2 = Line(SubHeight, SubWidth, Width, Axis.Y, false, Rotation);
      L3 = Line(SubHeight, -SubWidth, Height, Axis.X, false, Rotation);
      L4 = Line(-SubHeight, -SubWidth, Width, Axis.Y, true, Rotation);
    } else {
      L1 = Line(-SubHeight, SubWidth, Width, Axis.Y, false, Rotation);
      L2 = Line(-SubHeight, -SubWidth, Height, Axis.X, true, Rotation);
      L3 = Line(SubHeight, -SubWidth, Width, Axis.Y, true, Rotation);
      L4 = Line(SubHeight, SubWidth, Height, Axis.X, false, Rotation);
    }

    List<C_GObject> list = new();
    list.AddRange(C_GObject.LineToGObject(L1));
    list.AddRange(C_GObject.LineToGObject(L2));
    list.AddRange(C_GObject.LineToGObject(L3));
    list.AddRange(C_GObject.LineToGObject(L4));
    return list;
  }


  /// <summary>
  /// Same outline as a rectangle, with Height along local X and Width along local Y.
  /// </summary>
  private ModelData_Face DoSideMilling() {
    double Width = GetParameter("Width", 0);
    double Height = GetParameter("Height", 0);
    double Rotation = GetParameter("Rotation", 0);
    double SubWidth = Width / 2;
    double SubHeight = Height / 2;

    ModelData_Wire wire = new ModelData_Wire(Line(-SubHeight, SubWidth, Height, Axis.X, true, Rotation));
    wire.Append(Line(SubHeight, SubWidth, Width, Axis.Y, false, Rotation));
    wire.Append(Line(SubHeight, -SubWidth, Height, Axis.X, false, Rotation));
    wire.Append(Line(-SubHeight, -SubWidth, Width, Axis.Y, true, Rotation));
    ModelData_Plane pl = new ModelData_Plane(new ModelData_Axis3Placement());
    ModelData_Face face = new ModelData_Face(pl);
    face.Append(wire);
    return face;
  }

  /// <summary>
  /// The path uses half the tool's CutDiameter as rad. Height shrinks by the chord a circle of
  /// radius rad cuts at Width deep: 2·√(rad² − (rad − Width)²). For example, rad 50 and Width 10
  /// give √(2500 − 1600) = 30, so the chord is 60 and Height 100 leaves 40.
  /// </summary>
  private List<C_GObject> ProcessSideMilling(C_Tool Tool) {
    double rad = Tool.GetParameter("CutDiameter", 0) / 2;
    double Width = GetParameter("Width", 0);
    double Height = GetParameter("Height", 0);
    double Rotation = GetParameter("Rotation", 0);

    // CALCULATION
    double catetto = Math.Sqrt(Math.Pow(rad, 2) - Math.Pow(rad - Width, 2));
    double altezza = catetto * 2;
    Height = Height - altezza;
    double SubWidth = Width / 2;
    double SubHeight = Height / 2;

    ModelData_Edge L1;
    ModelData_Edge L2;
    ModelData_Edge L3;

    // The three lines are shifted by −rad in local Y: two Width-long sides at ±SubHeight joined by
    // the shortened Height line. Clockwise starts at the −SubHeight side and counter-clockwise at
    // the +SubHeight side.
    if (IsClockWise) {
      L1 = Line(-SubHeight, -SubWidth - rad, Width, Axis.Y, true, Rotation);
      L2 = Line(-SubHeight, SubWidth - rad, Height, Axis.X, true, Rotation);
      L3 = Line(SubHeight, SubWidth - rad, Width, Axis.Y, false, Rotation);
    } else {
      L1 = Line(SubHeight, -SubWidth - rad, Width, Axis.Y, true, Rotation);
      L2 = Line(SubHeight, SubWidth - rad, Height, Axis.X, false, Rotation);
      L3 = Line(-SubHeight, SubWidth - rad, Width, Axis.Y, false, Rotation);
    }

    List<C_GObject> list = new();
    list.AddRange(C_GObject.LineToGObject(L1));
    list.AddRange(C_GObject.LineToGObject(L2));
    list.AddRange(C_GObject.LineToGObject(L3));
    return list;
  }


  /// <summary>
  /// Rotates the point (X, Y) about the Z axis through the origin by Rotate degrees, using a
  /// throw-away circle whose radius has no effect. For example, (10, 0) at 90 degrees gives about
  /// (0, 10).
  /// </summary>
  private List<double> GetCirclePosition(double X, double Y, double Rotate) {
    ModelData_Point ax = new ModelData_Point(X, Y, 0);
    ModelData_Axis2Placement ax2 = new ModelData_Axis2Placement(ax, ModelData_Direction.ZDir(), ModelData_Direction.XDir());

    ModelData_Circle c = new ModelData_Circle(ax2, 2);

    c.Rotate(ModelData_Axis1Placement.OZ(), C_Calculate.DegreesToRadians(Rotate));
    return new List<double>() {
          c.Position().Location().X(),
          c.Position().Location().Y()
        };
  }

  /// <summary>
  /// The arc edge spans UMin to UMax on a circle centred at (X, Y) with local X as its reference
  /// direction, after the circle is turned about the origin. A reversed circle is trimmed with the
  /// same UMin and UMax.
  /// </summary>
  private ModelData_Edge Circle(double X, double Y, double Radius, double UMin, double UMax, double Rotate = 0, bool IsReversed = false) {
    ModelData_Axis2Placement ax2 = new ModelData_Axis2Placement(new ModelData_Point(X, Y, 0), ModelData_Direction.ZDir(), ModelData_Direction.XDir());
    ModelData_Circle c = new ModelData_Circle(ax2, Radius);
    c.Rotate(ModelData_Axis1Placement.OZ(), C_Calculate.DegreesToRadians(Rotate));

    if (IsReversed) {
      c = ModelData_Circle.Cast(c.Reversed());
    }

    return new ModelData_Edge(c, UMin, UMax);
  }

  /// <summary>
  /// Both branches end the edge at (X, Y) before rotation. With IsForeward true it runs from (X +
  /// Length, Y) back to that point, and with false from (X − Length, Y) to it; Axis.Y does the same
  /// along Y. For example, Line(0, 0, 5, Axis.X, true) runs from (5, 0) to (0, 0).
  /// </summary>
  private ModelData_Edge Line(double X, double Y, double Length, Axis Direction, bool IsForeward, double Rotate = 0) {
    ModelData_Line line;
    if (Direction == Axis.X) {
      line = new ModelData_Line(new ModelData_Point(X, Y, 0), ModelData_Direction.XDir());
    } else {
      line = new ModelData_Line(new ModelData_Point(X, Y, 0), ModelData_Direction.YDir());
    }

    line.Rotate(ModelData_Axis1Placement.OZ(), C_Calculate.DegreesToRadians(Rotate));

    ModelData_Edge lineEdge;
    if (IsForeward) {
      lineEdge = ModelData_Edge.Cast(new ModelData_Edge(line, 0, Length).Reversed());
    } else {
      lineEdge = ModelData_Edge.Cast(new ModelData_Edge(line.Reversed(), 0, Length).Reversed());
    }
    return lineEdge;
  }


  /// <summary>
  /// Without a drawing this returns null. Otherwise the drawing is processed with the tool radius,
  /// direction and Angle, and its ListOfEntities is chained into one wire.
  /// </summary>
  public ModelData_Face DoImported() {
    if (myDrawing != null) {
      double ToolRadius = 0;
      if (myTool != null) {
        ToolRadius = myTool.Tool.GetParameter("Diameter", 0) / 2;
      }
      myDrawing.Process(ToolRadius, IsClockWise, GetParameter("Angle", 0));

      ModelData_Wire mainwire = null;
      List<ModelData_Edge> retrace = new();
      // Entities that EntityToEdge cannot convert come back as null and are skipped, so the wire
      // holds only the convertible ones, in list order.
      foreach (C_Entity Ent in myDrawing.ListOfEntities) {
        ModelData_Edge Edge = EntityToEdge(Ent);

        if (Edge != null) {
          if (mainwire == null) {
            mainwire = new ModelData_Wire(Edge);
          } else {
            mainwire.Append(Edge);
          }
          // Open drawings append every edge again in reverse after the last one, last edge first,
          // which closes the wire by retracing it so the face can still be built.
          if (myDrawing.IsClosed == false) {
            retrace.Insert(0, ModelData_Edge.Cast(Edge.Reversed()));
          }
        }
      }
      foreach (ModelData_Edge Edge in retrace) {
        mainwire.Append(Edge);
      }
      // CREATION
      ModelData_Plane pl = new ModelData_Plane(new ModelData_Axis3Placement(new ModelData_Point(0, 0, 0), ModelData_Direction.ZDir(), ModelData_Direction.YDir()));
      ModelData_Face face = new ModelData_Face(pl);
      face.Append(mainwire);
      return face;
    }
    return null;
  }

  /// <summary>
  /// The drawing is processed again with the tool radius and direction but without Angle. Its
  /// G-code entity list then gives each line as start and end points, and each arc as a start point
  /// plus an arc object with centre, reverse flag and Arc value. Other entity types are dropped.
  /// </summary>
  private List<C_GObject> ProcessImported(double ToolRadius) {
    List<C_GObject> list = new();
    myDrawing.Process(ToolRadius, IsClockWise);
    foreach (C_Entity Ent in myDrawing.ListOfGCodeEntities) {
      switch (Ent.Type) {
        case C_Entity.TypeOfEntity.Line:
          list.Add(new C_GObject(Ent.X1, Ent.Y1));
          list.Add(new C_GObject(Ent.X2, Ent.Y2));
          break;
        case C_Entity.TypeOfEntity.Arc:
          list.Add(new C_GObject(Ent.X1, Ent.Y1));
          list.Add(new C_GObject(Ent.X2, Ent.Y2, Ent.X, Ent.Y, Ent.IsReverse, Ent.Arc));
          break;
        default:
          break;
      }
    }
    return list;
  }

  /// <summary>
  /// Lines are always reversed. Arcs are reversed unless IsReverse is set, so arc orientation
  /// follows the entity flag. Any exception while building yields null, and DoImported then skips
  /// the entity.
  /// </summary>
  private ModelData_Edge EntityToEdge(C_Entity Ent) {
    try {
      switch (Ent.Type) {
        case C_Entity.TypeOfEntity.Line: return ModelData_Edge.Cast(new ModelData_Edge(EntityToLine(Ent), Ent.UMin, Ent.UMax).Reversed());
        case C_Entity.TypeOfEntity.Arc:
          if (Ent.IsReverse) {
            return new ModelData_Edge(EntityToCircle(Ent), Ent.UMin, Ent.UMax);
          } else {
            return ModelData_Edge.Cast(new ModelData_Edge(EntityToCircle(Ent), Ent.UMin, Ent.UMax).Reversed());
          }
        default:
          return null;
      }
    } catch {
      return null;
    }
  }

  /// <summary>
  /// The infinite line passes through (X, Y) with direction (DX, DY), and EntityToEdge trims it
  /// with the entity's UMin and UMax.
  /// </summary>
  private ModelData_Line EntityToLine(C_Entity Ent) {
    ModelData_Direction dir = new ModelData_Direction(Ent.DX, Ent.DY, 0);
    return new ModelData_Line(new ModelData_Point(Ent.X, Ent.Y, 0), dir);
  }

  /// <summary>
  /// The circle is centred at (X, Y) with local X as its reference direction, so the entity's UMin
  /// and UMax are measured from local +X.
  /// </summary>
  private ModelData_Circle EntityToCircle(C_Entity Ent) {
    ModelData_Point center = new ModelData_Point(Ent.X, Ent.Y, 0);
    ModelData_Axis2Placement axis = new ModelData_Axis2Placement(center, ModelData_Direction.ZDir(), ModelData_Direction.XDir());
    return new ModelData_Circle(axis, Ent.Radius);
  }



  /// <summary>
  /// Null is not produced by any constructor here. GetType returns it for names it does not know.
  /// </summary>
  public enum TypeOfPreform {
    Null,
    Imported,
    Group,
    Circle,
    Rectangle,
    KeySlot,
    Slot,
    Hole,
    SideMilling,
  }

  /// <summary>
  /// Matches the exact, case-sensitive enum names. Any other string, including "Null", gives
  /// TypeOfPreform.Null.
  /// </summary>
  public static TypeOfPreform GetType(string TypeString) {
    switch (TypeString) {
      case "Group": return TypeOfPreform.Group;
      case "Imported": return TypeOfPreform.Imported;
      case "Circle": return TypeOfPreform.Circle;
      case "Rectangle": return TypeOfPreform.Rectangle;
      case "KeySlot": return TypeOfPreform.KeySlot;
      case "Slot": return TypeOfPreform.Slot;
      case "Hole": return TypeOfPreform.Hole;
      case "SideMilling": return TypeOfPreform.SideMilling;

    }
    return TypeOfPreform.Null;
  }

  /// <summary>
  /// Returns false and records a ParametersWasWrong state at the first failed check, and true
  /// otherwise. Types without a check always pass, and the tool is read only for side milling.
  /// </summary>
  public static bool HasRestrictions(TypeOfPreform type, List<Parameter> list, C_Tool Tool) {
    // KEYSLOT
    if (type == TypeOfPreform.KeySlot) {
      double MaDiameter = list.FirstOrDefault(a => a.Name == "MaDiameter").Value;
      double MiDiameter = list.FirstOrDefault(b => b.Name == "MiDiameter").Value;
      // Equal diameters pass. They make asin(1) in DoKeySlot, so the large arc is almost a full
      // circle.
      if (MaDiameter < MiDiameter) {
        C_States.Add(C_States.TypeState.ParametersWasWrong, "[D1] " + ElvoVan.Translations.Languages.GetTranslation("can not be less than") + " [D2]");
        return false;
      }
    }

    // SIDEMILLING
    if (type == TypeOfPreform.SideMilling) {
      double rad = Tool.GetParameter("CutDiameter", 0) / 2;
      double Width = list.FirstOrDefault(x => x.Name == "Width").Value;
      double Height = list.FirstOrDefault(x => x.Name == "Height").Value;
      // This is the same chord as in ProcessSideMilling. The chord must fit in Height, otherwise
      // the path length would go negative. A Width over the cutter's diameter gives no chord (NaN).
      double catetto = Math.Sqrt(Math.Pow(rad, 2) - Math.Pow(rad - Width, 2)) * 2;
      if (double.IsNaN(catetto) || catetto > Height) {
        C_States.Add(C_States.TypeState.ParametersWasWrong, ElvoVan.Translations.Languages.GetTranslation("The calculation was wrong please make [L1] higher o [L2] lower"));
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Fills the given list in place when one is passed, or a new list otherwise, and returns that
  /// same object. The entries end up in call order: type sizes, then Angle, Depth (default 6) and
  /// Steps (default 1) except for groups, then X, Y and Z.
  /// </summary>
  public static List<Parameter> CreateParameters(TypeOfPreform Type, List<Parameter>? list = null) {
    List<Parameter> value = new();
    if (list != null) {
      value = list;
    }

    switch (Type) {
      // Imported and Hole add no size entries, because their outline comes from the drawing or the
      // tool.
      case TypeOfPreform.Circle:
        Add(ref value, "Diameter", "[D] " + ElvoVan.Translations.Languages.GetTranslation("Diameter"), C_Program.DoToolTip(C_Program.TypeOfImage.HCircle, "-"), 0);
        break;
      case TypeOfPreform.Rectangle:
        Add(ref value, "Height", "[L1] " + ElvoVan.Translations.Languages.GetTranslation("Height"), C_Program.DoToolTip(C_Program.TypeOfImage.HRectangle, "-"), 0);
        Add(ref value, "Width", "[L2] " + ElvoVan.Translations.Languages.GetTranslation("Width"), C_Program.DoToolTip(C_Program.TypeOfImage.HRectangle, "-"), 0);
        Add(ref value, "Rotation", "[R] " + ElvoVan.Translations.Languages.GetTranslation("Rotation"), C_Program.DoToolTip(C_Program.TypeOfImage.HRectangle, "-"), 0);
        break;
      case TypeOfPreform.KeySlot:
        Add(ref value, "MaDiameter", "[D1] " + ElvoVan.Translations.Languages.GetTranslation("Large diameter"), C_Program.DoToolTip(C_Program.TypeOfImage.HKeySlot, "-"), 0);
        Add(ref value, "MiDiameter", "[D2] " + ElvoVan.Translations.Languages.GetTranslation("Small diameter"), C_Program.DoToolTip(C_Program.TypeOfImage.HKeySlot, "-"), 0);
        Add(ref value, "Length", "[L] " + ElvoVan.Translations.Languages.GetTranslation("Length"), C_Program.DoToolTip(C_Program.TypeOfImage.HKeySlot, "-"), 0);
        Add(ref value, "Rotation", "[R] " + ElvoVan.Translations.Languages.GetTranslation("Rotation"), C_Program.DoToolTip(C_Program.TypeOfImage.HKeySlot, "-"), 0);
        break;
      case TypeOfPreform.Slot:
        Add(ref value, "Diameter", "[D] " + ElvoVan.Translations.Languages.GetTranslation("Diameter"), C_Program.DoToolTip(C_Program.TypeOfImage.HSlot, "-"), 0);
        Add(ref value, "Length", "[L] " + ElvoVan.Translations.Languages.GetTranslation("Length"), C_Program.DoToolTip(C_Program.TypeOfImage.HSlot, "-"), 0);
        Add(ref value, "Rotation", "[R] " + ElvoVan.Translations.Languages.GetTranslation("Rotation"), C_Program.DoToolTip(C_Program.TypeOfImage.HSlot, "-"), 0);
        break;
      case TypeOfPreform.SideMilling:
        Add(ref value, "Height", "[L1] " + ElvoVan.Translations.Languages.GetTranslation("Height"), C_Program.DoToolTip(C_Program.TypeOfImage.HSideMilling, "-"), 0);
        Add(ref value, "Width", "[L2] " + ElvoVan.Translations.Languages.GetTranslation("Width"), C_Program.DoToolTip(C_Program.TypeOfImage.HSideMilling, "-"), 0);
        Add(ref value, "Rotation", "[R] " + ElvoVan.Translations.Languages.GetTranslation("Rotation"), C_Program.DoToolTip(C_Program.TypeOfImage.HSideMilling, "-"), 0);
        break;
    }

    // OBJECT POSITION
    if (Type != TypeOfPreform.Group) {
      Add(ref value, "Angle", "[A] " + ElvoVan.Translations.Languages.GetTranslation("Angle"), C_Program.DoToolTip(C_Program.TypeOfImage.Angle, "-"), 0);
      Add(ref value, "Depth", "[H] " + ElvoVan.Translations.Languages.GetTranslation("Depth"), C_Program.DoToolTip(C_Program.TypeOfImage.Depth, "-"), 6);
      Add(ref value, "Steps", "[N] " + ElvoVan.Translations.Languages.GetTranslation("Steps"), C_Program.DoToolTip(C_Program.TypeOfImage.Steps, "-"), 1);

    }
    Add(ref value, "X", "X", C_Program.DoToolTip(C_Program.TypeOfImage.X, "-"), 0);
    Add(ref value, "Y", "Y", C_Program.DoToolTip(C_Program.TypeOfImage.Y, "-"), 0);
    Add(ref value, "Z", "Z", C_Program.DoToolTip(C_Program.TypeOfImage.Z, "-"), 0);
    return value;
  }

  /// <summary>
  /// A missing name is added with Default. An existing entry keeps its value but gets a new
  /// Parameter with the new display name and tooltip, moved to the end of the list. Repeated calls
  /// therefore reorder entries to match the call order.
  /// </summary>
  static void Add(ref List<Parameter> List, string name, string displayname, StackPanel SP, double Default = 0) {
    if (!List.Exists(x => x.Name == name)) {
      Parameter param = new Parameter(name, Default, displayname);
      param.ToolTip = SP;
      List.Add(param);
    } else {
      // UPDATE
      Parameter param = List.First(x => x.Name == name);
      List.Remove(param);
      Parameter param1 = new Parameter(param.Name, param.Value, displayname);
      param1.ToolTip = SP;
      List.Add(param1);
    }
  }

  /// <summary>
  /// Index 0 sets no anchor, with the profile's length when a profile exists, or length 0 and side
  /// false when none does. Indexes 1 to 3 set a left, right or proportional anchor and need a
  /// profile; without one they record NoProfileNoAnchor and leave the anchor unchanged. Other
  /// indexes do nothing.
  /// </summary>
  public static void SetAnchor(int Index, C_Profile Profile, C_Preform Preform) {
    switch (Index) {
      case 0:
        if (Profile != null) {
          Preform.myAnchor.Set(C_Anchor.TypeOfAnchor.None,
                              Preform.GetParameter("X", 0), Profile.Length, Preform.IsRightSide);
        } else {
          Preform.myAnchor.Set(C_Anchor.TypeOfAnchor.None,
                              Preform.GetParameter("X", 0), 0, false);
        }
        break;
      case 1:
        if (Profile != null) {
          Preform.myAnchor.Set(C_Anchor.TypeOfAnchor.Left,
                              Preform.GetParameter("X", 0), Profile.Length, Preform.IsRightSide);
        } else {
          C_States.Add(C_States.TypeState.NoProfileNoAnchor, "");
        }
        break;
      case 2:
        if (Profile != null) {
          Preform.myAnchor.Set(C_Anchor.TypeOfAnchor.Right,
                                 Preform.GetParameter("X", 0), Profile.Length, Preform.IsRightSide);
        } else {
          C_States.Add(C_States.TypeState.NoProfileNoAnchor, "");
        }
        break;
      case 3:
        if (Profile != null) {
          Preform.myAnchor.Set(C_Anchor.TypeOfAnchor.Proportional,
                                 Preform.GetParameter("X", 0), Profile.Length, Preform.IsRightSide);
        } else {
          C_States.Add(C_States.TypeState.NoProfileNoAnchor, "");
        }
        break;
    }
  }




}
