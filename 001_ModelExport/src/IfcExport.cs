/*
 * Converts a Project's walls, beams, pillars and floors into an IFC2x3 file using the Xbim
 * toolkit. WriteToFile creates a temporary Xbim model with its owning user, application and
 * IfcProject. It adds one IfcBuilding, then passes each element marked ShowInIfc to a creator for
 * its type. Each creator builds an extruded solid, a placement, a material, a layer and an axis
 * curve inside write transactions, and attaches the product to the building. Project points are
 * metres and are multiplied by 1000 when written, while section sizes arrive in millimetres. The
 * temporary database is removed on every path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media.Media3D;
using CalvaRex.Common;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.Model.Algorithm;
using CalvaRex.Drawer.Localization.Properties;
using Xbim.Common;
using Xbim.Ifc2x3.ActorResource;
using Xbim.Ifc2x3.CostResource;
using Xbim.Ifc2x3.DateTimeResource;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.ExternalReferenceResource;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc2x3.MaterialResource;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.ProfileResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.QuantityResource;
using Xbim.Ifc2x3.RepresentationResource;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.Ifc2x3.StructuralElementsDomain;
using Xbim.Ifc2x3.TimeSeriesResource;
using Xbim.Ifc2x3.UtilityResource;
using Xbim.IO;
using Xbim.XbimExtensions;
using Xbim.XbimExtensions.Interfaces;

namespace ModelExport
{
    /// <summary>
    /// Holds no state apart from a constant, and every method works only on the XbimModel passed to
    /// it, so one instance can run several exports in turn.
    /// </summary>
    public class IfcExport
    {
        /// <summary>
        /// Name given to the IfcPresentationLayerAssignment that each wall, member, connector and
        /// slab body receives; every element gets its own assignment instance, all carrying this
        /// same name.
        /// </summary>
        private const string DefaultLayer = "Default Layer";

        /// <summary>
        /// Elements are exported group by group: all walls, then beams, pillars and floors, each
        /// filtered by ShowInIfc. detailedView adds frame members and connectors to walls and beams
        /// under floors. A failure while initialising the model returns without writing anything.
        /// </summary>
        public void WriteToFile(Project project, string path, bool detailedView)
        {
            XbimModel model = CreateandInitModel(project);

            // Null means the initial owner and project entities failed validation in
            // CreateandInitModel, so no file is produced.
            if (model == null) return;
            try
            {
                // The one building is shared by everything below; each created product is attached
                // to it through AddElement.
                IfcBuilding building = CreateBuilding(model);

                // CreateWall opens and commits its own transactions and attaches the wall itself,
                // unlike the beam and pillar loops below, which attach the returned product here.
                foreach (var wall in project.Elements.Where(e => e.ShowInIfc).OfType<Wall>())
                {
                    CreateWall(model, building, wall, detailedView);
                }

                foreach (var beam in project.Elements.Where(e => e.ShowInIfc).OfType<Beam>())
                {
                    var element = CreateBeam(model, beam);
                    // A beam that fails validation is left out of the file.
                    if (element == null) continue;

                    // The member was committed by CreateBeam's own transaction; AddElement changes
                    // the model again, so it needs a second write transaction.
                    using (XbimReadWriteTransaction txn = model.BeginTransaction("Add Beam"))
                    {
                        building.AddElement(element);
                        txn.Commit();
                    }
                }

                foreach (var pillar in project.Elements.Where(e => e.ShowInIfc).OfType<Pillar>())
                {
                    var element = CreatePillar(model, pillar);
                    // A pillar that fails validation is left out of the file.
                    if (element == null) continue;

                    // Same two-step pattern as for beams: the pillar is already committed, and
                    // only its link to the building is made here.
                    using (XbimReadWriteTransaction txn = model.BeginTransaction("Add Pillar"))
                    {
                        building.AddElement(element);
                        txn.Commit();
                    }
                }

                foreach (var floor in project.Elements.Where(e => e.ShowInIfc).OfType<Floor>())
                {
                    // detailedView is passed on as exportBeams; the slab that CreateFloor returns
                    // is not used here.
                    CreateFloor(model, building, floor, detailedView);
                }

                // Reached only if every creator returned normally; an exception skips the save and
                // goes straight to the cleanup.
                model.SaveAs(path, XbimStorageType.IFC);
            }
            finally
            {
                // On every path, also when an element or the file cannot be written. The database
                // name is captured before Close, while the model still exposes it.
                var tmpdatabase = model.DatabaseName;
                // Close and Dispose release the database before its files are deleted below.
                model.Close();
                model.Dispose();

                // The companion file has the same path with a jfm extension; File.Delete does not
                // throw when a file is absent, so a missing companion file is not an error.
                var jfmFile = Path.ChangeExtension(tmpdatabase, "jfm");
                File.Delete(tmpdatabase);
                File.Delete(jfmFile);
            }
        }

        /// <summary>
        /// Creates the single building in its own transaction. It gets the model's default owner,
        /// an ELEMENT composition type and a local placement at the origin, and is registered under
        /// model.IfcProject. CreateandInitModel must therefore have run first. Returns null, with
        /// the transaction left uncommitted, when validation reports any error.
        /// </summary>
        private static IfcBuilding CreateBuilding(XbimModel model)
        {
            IfcBuilding ifcBuilding;
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Building"))
            {
                ifcBuilding = model.Instances.New<IfcBuilding>();
                // Fixed name; no project data reaches the building entity.
                ifcBuilding.Name = "Default Building";
                ifcBuilding.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcBuilding.OwnerHistory.OwningApplication = model.DefaultOwningApplication;
                ifcBuilding.CompositionType = IfcElementCompositionEnum.ELEMENT;
                ifcBuilding.ObjectPlacement = model.Instances.New<IfcLocalPlacement>();
                // The cast matches the placement just created; the check below gives it an
                // IfcAxis2Placement3D at (0,0,0) only when it has no relative placement yet.
                var lp = ifcBuilding.ObjectPlacement as IfcLocalPlacement;
                if (lp != null)
                {
                    if (lp.RelativePlacement == null)
                    {
                        lp.RelativePlacement = model.Instances.New<IfcAxis2Placement3D>();

                        (lp.RelativePlacement as IfcAxis2Placement3D).SetNewLocation(0, 0, 0);
                    }
                }
                // AddBuilding relies on the IfcProject that CreateandInitModel created in the same
                // model.
                model.IfcProject.AddBuilding(ifcBuilding);
                // Validate checks only the entities changed in this transaction and prints its
                // messages to Console.Out; any nonzero result returns null without committing.
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                    txn.Commit();
                else return null;
            }
            return ifcBuilding;
        }

        private static XbimModel CreateandInitModel(Project project)
        {
            // The random suffix from TempFiles.RandomString(4) makes the database name differ
            // between exports; WriteToFile deletes this database when it is done.
            XbimModel model = XbimModel.CreateModel("CalvaRex Buildings Export " + CalvaRex.Common.TempFiles.RandomString(4), XbimDBAccess.ReadWrite);
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Initialise Model"))
            {
                // A blank or whitespace customer falls back to the localized default name, and the
                // same value is then also used as the family name.
                model.DefaultOwningUser.ThePerson.GivenName = String.IsNullOrWhiteSpace(project.ProjectInfo.Customer) ? Strings.IfcDefaultName : project.ProjectInfo.Customer;
                model.DefaultOwningUser.ThePerson.FamilyName = model.DefaultOwningUser.ThePerson.GivenName;

                // Get the name of the company that is building the project
                model.DefaultOwningUser.TheOrganization.Name = string.IsNullOrWhiteSpace(project.ProjectInfo.BuildingCompany) ? Strings.IfcDefaultOrganization : project.ProjectInfo.BuildingCompany;

                // Used by Revit to identify the application that originally created the IFC file with all the IFC entities
                // no particular string is required
                model.DefaultOwningApplication.ApplicationIdentifier = Strings.WindowTitle;
                model.DefaultOwningApplication.ApplicationFullName = Strings.WindowTitle;
                // The application version comes from the program's own version helper, so the file
                // records which build wrote it.
                model.DefaultOwningApplication.Version = CalvaRex.Drawer.Model.Version.GetVersion();
                model.DefaultOwningApplication.ApplicationDeveloper.Name = Strings.WindowTitle;

                // Every shape created later takes its context from
                // model.IfcProject.ModelContext(), so this project and its Initialize call must
                // come before any element is built.
                IfcProject ifcProject = model.Instances.New<IfcProject>();
                ifcProject.Initialize(ProjectUnits.SIUnitsUK);
                ifcProject.Name = Strings.IfcDefaultProject;
                ifcProject.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcProject.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                if (model.Validate(txn.Modified(), Console.Out) == 0)
                    txn.Commit();
                else return null;
            }
            return model;
        }

        /// <summary>
        /// Builds one IfcWallStandardCase in a first transaction. For framework sections in
        /// detailed view, a second transaction adds frame beams and pillars. For primary walls in
        /// detailed view, DrawConnection then adds traction and shear connector blocks, each in its
        /// own transaction. The section must be WallSectionFramework or WallSectionXlam; any other
        /// type makes the cast throw.
        /// </summary>
        private void CreateWall(XbimModel model, IfcBuilding building, Wall wall, bool detailedView)
        {
            double thickness;
            // A local copy lets Xlam walls switch off frame members, while the connector block at
            // the end still tests the caller's detailedView.
            var doDetailed = detailedView;
            var framework = wall.WallSection as WallSectionFramework;
            if (framework != null)
            {
                // Framework walls get a fixed 10 mm solid; their frame is exported as separate
                // members when detailed.
                thickness = 10;
            }
            else
            {
                doDetailed = false;
                // Xlam walls use the total thickness of their layers as the extrusion depth and
                // never get frame members.
                thickness = ((WallSectionXlam)wall.WallSection).Xlam.LayersTotalThickness;
            }

            // Unit vector from Point1 to Point2. It is the wall's local X in the placement and the
            // step direction for pillars and connectors. If the two points coincide, Normalize
            // divides zero by zero and gives NaN components.
            Vector3D orientation = wall.Point2 - wall.Point1;
            orientation.Normalize();

            #region Things to do inside the transaction

            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Wall"))
            {
                IfcWallStandardCase ifcWall = model.Instances.New<IfcWallStandardCase>();
                ifcWall.Name = wall.Name;
                ifcWall.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcWall.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                IfcPolyline plFootPrint = model.Instances.New<IfcPolyline>();
                IfcCartesianPoint fp0 = model.Instances.New<IfcCartesianPoint>();
                // The outline lies in the wall's own plane: X runs along the wall from -Length/2
                // to +Length/2 and Y is height, both in millimetres. For Length 4 m and Height 2.5
                // m, the points are (-2000,0), (2000,0), (2000,2500), (-2000,2500) and back to the
                // first.
                fp0.SetXY(-wall.Length * 500, 0);
                plFootPrint.Points.Add(fp0);
                IfcCartesianPoint fp1 = model.Instances.New<IfcCartesianPoint>();
                fp1.SetXY(wall.Length * 500, 0);
                plFootPrint.Points.Add(fp1);

                if (wall.Extended)
                {
                    // The outline runs fp0, fp1, then the roof points in the reverse of the order
                    // GetRoofPoints returns them, and finally closes at fp0.
                    foreach (var point in wall.GetRoofPoints().Reverse())
                    {
                        var fpN = model.Instances.New<IfcCartesianPoint>();
                        var distanceFromPoint1 = wall.Point1.DistanceTo2D(point);
                        // X is the point's plan distance from Point1 minus half the length, and Y
                        // is its height above Point1, both in millimetres. On a 4 m wall, a roof
                        // point 1 m from Point1 and 3 m above it becomes (-1000, 3000).
                        fpN.SetXY((distanceFromPoint1 - wall.Length / 2) * 1000 ,(point.Z - wall.Point1.Z) * 1000);
                        plFootPrint.Points.Add(fpN);
                    }
                }
                else
                {
                    IfcCartesianPoint fp2 = model.Instances.New<IfcCartesianPoint>();
                    fp2.SetXY(wall.Length * 500, wall.Height * 1000);
                    plFootPrint.Points.Add(fp2);
                    IfcCartesianPoint fp3 = model.Instances.New<IfcCartesianPoint>();
                    fp3.SetXY(-wall.Length * 500, wall.Height * 1000);
                    plFootPrint.Points.Add(fp3);
                }

                // Close profile
                plFootPrint.Points.Add(fp0);

                IfcArbitraryClosedProfileDef ifcFootPrint = model.Instances.New<IfcArbitraryClosedProfileDef>();
                ifcFootPrint.ProfileType = IfcProfileTypeEnum.AREA;
                ifcFootPrint.OuterCurve = plFootPrint;

                //model as a swept area solid
                IfcExtrudedAreaSolid body = model.Instances.New<IfcExtrudedAreaSolid>();
                // thickness goes into Depth without the ×1000 scaling used for points, so it must
                // already be in millimetres.
                body.Depth = thickness;
                body.SweptArea = ifcFootPrint;

                body.ExtrudedDirection = model.Instances.New<IfcDirection>();
                body.ExtrudedDirection.SetXYZ(0, 0, 1);

                //parameters to insert the geometry in the model
                IfcCartesianPoint origin = model.Instances.New<IfcCartesianPoint>();
                // With Axis (0,-1,0) and RefDirection (1,0,0), profile X stays along local X and
                // profile Y becomes local +Z, so the outline stands upright. The extrusion runs
                // along Axis. Starting at Y = Depth/2, a 100 mm solid spans +50 to -50, centred on
                // the Point1–Point2 line.
                origin.SetXYZ(0, body.Depth * 0.5, 0);
                body.Position = model.Instances.New<IfcAxis2Placement3D>();
                body.Position.Location = origin;
                body.Position.RefDirection = model.Instances.New<IfcDirection>();
                body.Position.RefDirection.SetXYZ(1, 0, 0);
                body.Position.Axis = model.Instances.New<IfcDirection>();
                body.Position.Axis.SetXYZ(0, -1.0, 0);

                //Create a Definition shape to hold the geometry
                IfcShapeRepresentation shape = model.Instances.New<IfcShapeRepresentation>();
                shape.ContextOfItems = model.IfcProject.ModelContext();
                // SweptSolid and Body mark this as the 3D body representation; every creator in
                // this class uses the same pair.
                shape.RepresentationType = "SweptSolid";
                shape.RepresentationIdentifier = "Body";
                shape.Items.Add(body);

                //Create a Product Definition and add the model geometry to the wall
                IfcProductDefinitionShape prodShape = model.Instances.New<IfcProductDefinitionShape>();
                prodShape.Representations.Add(shape);
                ifcWall.Representation = prodShape;

                //now place the wall into the model
                IfcLocalPlacement lp = model.Instances.New<IfcLocalPlacement>();
                IfcAxis2Placement3D ax3d = model.Instances.New<IfcAxis2Placement3D>();
                IfcCartesianPoint orig = model.Instances.New<IfcCartesianPoint>();
                ;
                // The origin is the plan midpoint of Point1 and Point2 at Point1's height,
                // matching an outline centred on X = 0. For Point1 (0,0,0) and Point2 (4,0,0), the
                // origin is (2000,0,0) and RefDirection is (1,0,0).
                orig.SetXYZ(500 * (wall.Point1.X + wall.Point2.X), 500 * (wall.Point1.Y + wall.Point2.Y), 1000 * wall.Point1.Z);
                ax3d.Location = orig;
                ax3d.RefDirection = model.Instances.New<IfcDirection>();
                // RefDirection keeps any Z difference between Point1 and Point2, while Axis stays
                // vertical.
                ax3d.RefDirection.SetXYZ(orientation.X, orientation.Y, orientation.Z);
                ax3d.Axis = model.Instances.New<IfcDirection>();
                ax3d.Axis.SetXYZ(0, 0, 1);
                lp.RelativePlacement = ax3d;
                ifcWall.ObjectPlacement = lp;

                IfcWallType ifcWallType = model.Instances.New<IfcWallType>();
                ifcWallType.PredefinedType = IfcWallTypeEnum.POLYGONAL;

                IfcMaterial ifcMaterial = model.Instances.New<IfcMaterial>();
                // A new IfcMaterial is made for each wall, named after its section, even when
                // several walls share one section.
                ifcMaterial.Name = wall.WallSection.Name;
                IfcRelAssociatesMaterial rel = model.Instances.New<IfcRelAssociatesMaterial>();
                rel.RelatingMaterial = ifcMaterial;
                rel.RelatedObjects.Add(ifcWall);

                var ifcPresentationLayerAssignment = model.Instances.New<IfcPresentationLayerAssignment>();
                ifcPresentationLayerAssignment.Name = DefaultLayer;
                ifcPresentationLayerAssignment.AssignedItems.Add(shape);

                //Wall axis
                IfcPolyline polyLine = model.Instances.New<IfcPolyline>();
                IfcCartesianPoint start = model.Instances.New<IfcCartesianPoint>();
                ;
                start.SetXY(0.0, 0.0);
                IfcCartesianPoint end1 = model.Instances.New<IfcCartesianPoint>();
                end1.SetXY(4000.0, 0.0);
                polyLine.Points.Add(start);
                polyLine.Points.Add(end1);
                IfcCartesianPoint end2 = model.Instances.New<IfcCartesianPoint>();
                end2.SetXY(4000.0, 2000.0);
                polyLine.Points.Add(end2);

                IfcShapeRepresentation ifcShapeRepresentation2 = model.Instances.New<IfcShapeRepresentation>();
                ifcShapeRepresentation2.ContextOfItems = model.IfcProject.ModelContext();
                ifcShapeRepresentation2.RepresentationIdentifier = "Axis";
                ifcShapeRepresentation2.RepresentationType = "Curve2D";
                ifcShapeRepresentation2.Items.Add(polyLine);

                prodShape.Representations.Add(ifcShapeRepresentation2);

                // The count Validate returns is not used here. The wall is attached and committed
                // whatever it reports, whereas beams, pillars, connectors and slabs are committed
                // only on zero.
                model.Validate(txn.Modified(), Console.Out);

                building.AddElement(ifcWall);

                txn.Commit();
            }
            #endregion


            // Only framework walls can still have doDetailed set here, so framework is non-null
            // inside this block.
            if (doDetailed)
            {
                // All frame members of one wall share this transaction. The segment overloads of
                // CreateBeam and CreatePillar open no transaction themselves, and nothing in this
                // block is validated.
                using (var txn = model.BeginTransaction("Create Wall beam"))
                {
                    var framename = "Frame of " + wall.Name;
                    // First frame beam, from Point1 to Point2 shifted by half of Htrav along
                    // Dimension3D.Depth. Framework sizes are millimetres, hence /1000 and /2000.
                    // FrameworkDepth/2000 fills CreateBeam's halfHeight slot and Htrav/2000 its
                    // halfWidth slot. With Htrav 80, the shift is 0.04 m and the half-size is 0.04
                    // m.
                    var frame = CreateBeam(model, new Segment { Point1 = wall.Point1.Add(framework.Framework.Htrav / 2 / 1000, Dimension3D.Depth), Point2 = wall.Point2.Add(framework.Framework.Htrav / 2 / 1000, Dimension3D.Depth) }, framework.Framework.FrameworkDepth / 2000.0, framework.Framework.Htrav / 2000.0, framename, framework.Framework.FrameworkMaterial.Name);

                    building.AddElement(frame);

                    if (!wall.Extended) // Fix for Extended Wall Export and compatability with Tekla
                    {
                        // Second frame beam along Point3 to Point4, shifted the opposite way by
                        // the same half Htrav; extended walls keep only the first beam.
                        frame = CreateBeam(model, new Segment { Point1 = wall.Point3.Add(-framework.Framework.Htrav / 2 / 1000, Dimension3D.Depth), Point2 = wall.Point4.Add(-framework.Framework.Htrav / 2 / 1000, Dimension3D.Depth) }, framework.Framework.FrameworkDepth / 2000.0, framework.Framework.Htrav / 2000.0, framename, framework.Framework.FrameworkMaterial.Name);

                        building.AddElement(frame);
                    }

                    // Positions are distances from Point1 along the wall in metres, since they
                    // step a metre point along orientation; GetPillarHeight returns millimetres,
                    // hence the /1000.
                    var pillars = WallVerificationHelper.EnumerateInternalPillarPositions(wall);
                    foreach (var pillarPos in pillars)
                    {
                        // Point2 is the start because the pillar overload extrudes upward from
                        // Point2. The segment runs from Htrav past the start to Htrav short of the
                        // pillar height, both along Dimension3D.Depth. With Htrav 100 and height
                        // 2500, the offsets are 0.1 and 2.4, a 2.3 m segment. The section is
                        // BmontInt along the wall and FrameworkDepth across it.
                        var pillar = CreatePillar(model, new Segment
                        {
                            Point2 = wall.Point1.Add(pillarPos, orientation).Add(framework.Framework.Htrav / 1000, Dimension3D.Depth),
                            Point1 = wall.Point1.Add(pillarPos, orientation).Add(WallVerificationHelper.GetPillarHeight(wall, pillarPos) / 1000 - framework.Framework.Htrav / 1000, Dimension3D.Depth)
                        }, framework.Framework.BmontInt / 2000.0,framework.Framework.FrameworkDepth/2000.0, framename, framework.Framework.FrameworkMaterial.Name, orientation);
                        building.AddElement(pillar);
                    }

                    // End pillar at Point1, set in by half of BmontExt so that its BmontExt-wide
                    // section ends at the wall end. With BmontExt 120, the centre is 0.06 m in and
                    // the section spans 0 to 0.12 m. Its height is taken at distance 0.
                    var pillar1 = CreatePillar(model, new Segment
                    {
                        Point2 = wall.Point1.Add(framework.Framework.BmontExt/2000, orientation).Add(framework.Framework.Htrav / 1000, Dimension3D.Depth),
                        Point1 = wall.Point1.Add(framework.Framework.BmontExt/2000, orientation).Add(-framework.Framework.Htrav / 1000 + WallVerificationHelper.GetPillarHeight(wall, 0) / 1000, Dimension3D.Depth)
                    }, framework.Framework.BmontExt / 2000.0, framework.Framework.FrameworkDepth / 2000.0, framename, framework.Framework.FrameworkMaterial.Name, orientation);
                    building.AddElement(pillar1);

                    // Mirror of the first end pillar: stepped back from Point2 by half of
                    // BmontExt, with its height taken at wall.Length.
                    var pillar2 = CreatePillar(model, new Segment
                    {
                        Point2 = wall.Point2.Add(-framework.Framework.BmontExt / 2000, orientation).Add(framework.Framework.Htrav / 1000, Dimension3D.Depth),
                        Point1 = wall.Point2.Add(-framework.Framework.BmontExt / 2000, orientation).Add(-framework.Framework.Htrav / 1000 + WallVerificationHelper.GetPillarHeight(wall, wall.Length) / 1000, Dimension3D.Depth)
                    }, framework.Framework.BmontExt / 2000.0, framework.Framework.FrameworkDepth / 2000.0, framename, framework.Framework.FrameworkMaterial.Name, orientation);
                    building.AddElement(pillar2);

                    txn.Commit();
                }

            }

            // This tests detailedView rather than doDetailed, so primary Xlam walls also get
            // connectors.
            if (wall.PrimaryElement && detailedView)
            {
                var trd = new TractionConnectorDescriptor(wall.TractionConnection);
                // Literal \P sequences in the descriptor text become line breaks in the IFC
                // description.
                var description = trd.Description.Replace("\\P", "\n");
                // Traction connectors sit 0.1 m inside each end of the wall, measured along
                // orientation.
                DrawConnection(model, building, wall.Point1.Add(0.1, orientation), orientation, false, trd.Title,
                    description);
                DrawConnection(model, building, wall.Point2.Add(-0.1, orientation), orientation, false, trd.Title,
                    description);

                var trs = new ShearConnectorDescriptor(wall.ShearConnection);
                description = trs.Description.Replace("\\P", "\n");
                // Shear connectors split the wall into count equal bays and sit at each bay's
                // centre, with i taking 0.5, 1.5 and so on while below count. For a 6 m wall and
                // count 3, the bay is 2 m and connectors land 1, 3 and 5 m from Point1; count 1
                // puts one at mid-length.
                var count = ConnectorProperties.GetShearConnectorNumber(wall);
                var margins = wall.Length/count;
                for (var i = 0.5; i < count; i++)
                {
                    DrawConnection(model, building, wall.Point1.Add(margins*i, orientation), orientation, true, trs.Title, description);
                }


            }

        }


        /// <summary>
        /// Wraps the segment overload in its own transaction. Returns null, uncommitted, on any
        /// validation error; otherwise returns the committed member, which the caller still
        /// attaches to the building. Any section type other than LinearSection falls back to 0.1 m
        /// halves, a 200 mm square. beam.LinearSection itself must be non-null, since its Name is
        /// read.
        /// </summary>
        private IfcProduct CreateBeam(XbimModel model, Beam beam)
        {
            using (var txn = model.BeginTransaction("Create Beam"))
            {
                var ls = beam.LinearSection as LinearSection;
                var halfWidth = ls == null ? 0.1 : ls.Base / 1000.0 / 2.0;
                var halfHeight = ls == null ? 0.1 : ls.Height / 1000.0 / 2.0;
                // Half the Base fills the overload's halfHeight slot and half the Height its
                // halfWidth slot. Because that overload points profile X upward, a horizontal beam
                // ends up with Height vertical and Base horizontal. Base 100 and Height 200 give
                // 0.05 and 0.1.
                var ifcProp = CreateBeam(model, beam.ToSegment(), halfWidth, halfHeight, beam.Name, beam.LinearSection.Name);

                if (model.Validate(txn.Modified(), Console.Out) == 0)
                    txn.Commit();
                else return null;

                return ifcProp;
            }

        }


        /// <summary>
        /// Same validate-then-commit pattern as CreateBeam(Beam), with the same 0.1 m fallback.
        /// Direction (1,0,0) lays the section's Base along global X and its Height along Y.
        /// </summary>
        private IfcProduct CreatePillar(XbimModel model, Pillar pillar)
        {
            using (var txn = model.BeginTransaction("Create pillar"))
            {
                var ls = pillar.LinearSection as LinearSection;
                var halfWidth = ls == null ? 0.1 : ls.Base / 1000.0 / 2.0;
                var halfHeight = ls == null ? 0.1 : ls.Height / 1000.0 / 2.0;

                var ifcProp = CreatePillar(model, pillar.ToSegment(), halfWidth, halfHeight, pillar.Name, pillar.LinearSection.Name, new Vector3D(1,0,0));

                if (model.Validate(txn.Modified(), Console.Out) == 0)
                    txn.Commit();
                else return null;

                return ifcProp;
            }

        }

        /// <summary>
        /// Builds a vertical IfcMember without opening a transaction, so the caller must have one
        /// open. The body's Location puts the rectangle at Point2 in plan, and the placement lifts
        /// it to Point2.Z. From there it is extruded straight up by the segment length. Only Point2
        /// and the length come from the segment, so a sloping segment still gives a vertical
        /// member.
        /// </summary>
        private static IfcMember CreatePillar(XbimModel model, Segment segment, double halfBase, double halfHeight, string name, string materialLabel, Vector3D direction)
        {
            var ifcMember = model.Instances.New<IfcMember>();
            ifcMember.Name = name;
            ifcMember.OwnerHistory.OwningUser = model.DefaultOwningUser;
            ifcMember.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

            var plFootPrint = model.Instances.New<IfcPolyline>();

            //build a rectangular profile around wall
            var fp0 = model.Instances.New<IfcCartesianPoint>();
            var fp1 = model.Instances.New<IfcCartesianPoint>();
            var fp2 = model.Instances.New<IfcCartesianPoint>();
            var fp3 = model.Instances.New<IfcCartesianPoint>();

            // Vector3D is a struct, so normalising changes only this parameter copy, never the
            // caller's vector.
            direction.Normalize();
            var ortho = direction.RotateOnAxes(new Vector3D(0,0,1),Math.PI / 2);

            var startPoint = new Point3D();

            // The corners are symmetric about the origin, so the sense of the quarter turn does
            // not change the rectangle. With direction (1,0,0), halfBase 0.1 and halfHeight 0.15,
            // the corners are (±100, ±150) mm.
            var left = startPoint.Add(-halfBase, direction).Add(-halfHeight, ortho);
            var right = startPoint.Add(halfBase, direction).Add(-halfHeight, ortho);
            var right2 = startPoint.Add(halfBase, direction).Add(halfHeight, ortho);
            var left2 = startPoint.Add(-halfBase, direction).Add(halfHeight, ortho);

            fp0.SetXY(left.X * 1000, left.Y * 1000);
            fp1.SetXY(right.X * 1000, right.Y * 1000);
            fp2.SetXY(right2.X * 1000, right2.Y * 1000);
            fp3.SetXY(left2.X * 1000, left2.Y * 1000);
            plFootPrint.Points.Add(fp0); plFootPrint.Points.Add(fp1); plFootPrint.Points.Add(fp2); plFootPrint.Points.Add(fp3); plFootPrint.Points.Add(fp0);

            var ifcFootPrint = model.Instances.New<IfcArbitraryClosedProfileDef>();
            ifcFootPrint.ProfileType = IfcProfileTypeEnum.AREA;
            ifcFootPrint.OuterCurve = plFootPrint;

            //model as a swept area solid
            var body = model.Instances.New<IfcExtrudedAreaSolid>();
            // Segment length in metres becomes the extrusion depth in millimetres.
            body.Depth = segment.Length * 1000;
            body.SweptArea = ifcFootPrint;

            body.ExtrudedDirection = model.Instances.New<IfcDirection>();
            body.ExtrudedDirection.SetXYZ(0, 0, 1);

            //parameters to insert the geometry in the model
            var origin = model.Instances.New<IfcCartesianPoint>();
            // Only plan position is set on the body, and its Axis and RefDirection are left unset,
            // so the IFC default of a Z-up placement applies and the extrusion is vertical.
            origin.SetXYZ(segment.Point2.X * 1000, segment.Point2.Y * 1000, 0);
            body.Position = model.Instances.New<IfcAxis2Placement3D>();
            body.Position.Location = origin;

            //Create a Definition shape to hold the geometry
            var shape = model.Instances.New<IfcShapeRepresentation>();
            shape.ContextOfItems = model.IfcProject.ModelContext();
            shape.RepresentationType = "SweptSolid";
            shape.RepresentationIdentifier = "Body";
            shape.Items.Add(body);

            //Create a Product Definition and add the model geometry to the wall
            var prodShape = model.Instances.New<IfcProductDefinitionShape>();
            prodShape.Representations.Add(shape);
            ifcMember.Representation = prodShape;

            //now place the wall into the model
            var lp = model.Instances.New<IfcLocalPlacement>();
            var ax3d = model.Instances.New<IfcAxis2Placement3D>();

            var orig = model.Instances.New<IfcCartesianPoint>();            
            // Height comes from the object placement and plan position from the body, the opposite
            // split from CreateBeam's segment overload.
            orig.SetXYZ(0, 0, 1000 * segment.Point2.Z);
            ax3d.Location = orig;
            ax3d.RefDirection = model.Instances.New<IfcDirection>();
            ax3d.RefDirection.SetXYZ(1, 0, 0);
            ax3d.Axis = model.Instances.New<IfcDirection>();
            ax3d.Axis.SetXYZ(0, 0, 1);
            lp.RelativePlacement = ax3d;
            ifcMember.ObjectPlacement = lp;

            // Set material
            var material = model.Instances.New<IfcMaterial>();
            material.Name = materialLabel;
            var rel = model.Instances.New<IfcRelAssociatesMaterial>();
            rel.RelatingMaterial = material;
            rel.RelatedObjects.Add(ifcMember);

            var ifcPresentationLayerAssignment = model.Instances.New<IfcPresentationLayerAssignment>();
            ifcPresentationLayerAssignment.Name = DefaultLayer;
            ifcPresentationLayerAssignment.AssignedItems.Add(shape);

            //Wall axis
            var polyLine = model.Instances.New<IfcPolyline>();
            var start = model.Instances.New<IfcCartesianPoint>();; start.SetXY(0.0, 0.0);
            var end1 = model.Instances.New<IfcCartesianPoint>(); end1.SetXY(4000.0, 0.0);
            polyLine.Points.Add(start); polyLine.Points.Add(end1);
            var end2 = model.Instances.New<IfcCartesianPoint>(); end2.SetXY(4000.0, 2000.0);
            polyLine.Points.Add(end2);

            var ifcShapeRepresentation2 = model.Instances.New<IfcShapeRepresentation>();
            ifcShapeRepresentation2.ContextOfItems = model.IfcProject.ModelContext();
            ifcShapeRepresentation2.RepresentationIdentifier = "Axis";
            ifcShapeRepresentation2.RepresentationType = "Curve2D";
            ifcShapeRepresentation2.Items.Add(polyLine);

            prodShape.Representations.Add(ifcShapeRepresentation2);

            return ifcMember;
        }

        /// <summary>
        /// Builds an IfcMember extruded from Point1 along the Point1→Point2 direction for the
        /// segment length, without opening a transaction; callers supply one. The profile is
        /// centred on the member axis: X spans ±halfWidth and Y spans ±halfHeight, in millimetres.
        /// </summary>
        private IfcProduct CreateBeam(XbimModel model, Segment beam,  double halfHeight, double halfWidth, string label, string materialLabel)
        {
            var startPoint = beam.Point1;
            var orientation = beam.Point2 - beam.Point1;
            orientation.Normalize();

            var ifcMember = model.Instances.New<IfcMember>();
            ifcMember.Name = label;
            ifcMember.OwnerHistory.OwningUser = model.DefaultOwningUser;
            ifcMember.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

            var plFootPrint = model.Instances.New<IfcPolyline>();

            //build a rectangular profile around wall
            var fp0 = model.Instances.New<IfcCartesianPoint>();
            var fp1 = model.Instances.New<IfcCartesianPoint>();
            var fp2 = model.Instances.New<IfcCartesianPoint>();
            var fp3 = model.Instances.New<IfcCartesianPoint>();

            // With halfWidth 0.1 and halfHeight 0.05, the corners are (-100,-50), (-100,50),
            // (100,50), (100,-50), closed back at fp0.
            fp0.SetXY(-halfWidth*1000, -halfHeight*1000);            

            fp1.SetXY(-halfWidth * 1000, halfHeight * 1000);

            fp2.SetXY(halfWidth * 1000, halfHeight * 1000);

            fp3.SetXY(halfWidth * 1000, -halfHeight*1000);

            plFootPrint.Points.Add(fp0); plFootPrint.Points.Add(fp1); plFootPrint.Points.Add(fp2); plFootPrint.Points.Add(fp3); plFootPrint.Points.Add(fp0);

            var ifcFootPrint = model.Instances.New<IfcArbitraryClosedProfileDef>();
            ifcFootPrint.ProfileType = IfcProfileTypeEnum.AREA;
            ifcFootPrint.OuterCurve = plFootPrint;

            //model as a swept area solid
            var body = model.Instances.New<IfcExtrudedAreaSolid>();
            body.Depth = beam.Length * 1000;
            body.SweptArea = ifcFootPrint;

            body.ExtrudedDirection = model.Instances.New<IfcDirection>();
            body.ExtrudedDirection.SetXYZ(0, 0, 1);

            //parameters to insert the geometry in the model
            var origin = model.Instances.New<IfcCartesianPoint>();
            // The body position is the identity; all orientation comes from the object placement
            // below.
            origin.SetXYZ(0, 0, 0); 
            body.Position = model.Instances.New<IfcAxis2Placement3D>();
            body.Position.Location = origin;
            body.Position.RefDirection = model.Instances.New<IfcDirection>();
            body.Position.RefDirection.SetXYZ(1, 0, 0);
            body.Position.Axis = model.Instances.New<IfcDirection>();
            body.Position.Axis.SetXYZ(0, 0, 1);

            //Create a Definition shape to hold the geometry
            var shape = model.Instances.New<IfcShapeRepresentation>();
            shape.ContextOfItems = model.IfcProject.ModelContext();
            shape.RepresentationType = "SweptSolid";
            shape.RepresentationIdentifier = "Body";
            shape.Items.Add(body);

            //Create a Product Definition and add the model geometry to the wall
            var prodShape = model.Instances.New<IfcProductDefinitionShape>();
            prodShape.Representations.Add(shape);
            ifcMember.Representation = prodShape;

            //now place the wall into the model
            var lp = model.Instances.New<IfcLocalPlacement>();
            var ax3d = model.Instances.New<IfcAxis2Placement3D>();

            var orig = model.Instances.New<IfcCartesianPoint>();
            // The start point goes in here, in millimetres, so the extrusion begins at Point1.
            orig.SetXYZ(startPoint.X * 1000, startPoint.Y * 1000, startPoint.Z * 1000);
            ax3d.Location = orig;
            ax3d.RefDirection = model.Instances.New<IfcDirection>();
            // Axis along the member makes the extrusion follow it, and RefDirection up makes
            // profile X vertical, with profile Y as Axis × RefDirection. For a member from (0,0,0)
            // to (5,0,0), the depth is 5000 and profile Y points along (0,-1,0).
            ax3d.RefDirection.SetXYZ(0, 0, 1);
            ax3d.Axis = model.Instances.New<IfcDirection>();
            ax3d.Axis.SetXYZ(orientation.X, orientation.Y, orientation.Z);
            lp.RelativePlacement = ax3d;
            ifcMember.ObjectPlacement = lp;

            // Set material
            var material = model.Instances.New<IfcMaterial>();
            material.Name = materialLabel;
            var rel = model.Instances.New<IfcRelAssociatesMaterial>();
            rel.RelatingMaterial = material;
            rel.RelatedObjects.Add(ifcMember);

            var ifcPresentationLayerAssignment = model.Instances.New<IfcPresentationLayerAssignment>();
            ifcPresentationLayerAssignment.Name = DefaultLayer;
            ifcPresentationLayerAssignment.AssignedItems.Add(shape);

            //Wall axis
            var polyLine = model.Instances.New<IfcPolyline>();
            var start = model.Instances.New<IfcCartesianPoint>(); start.SetXY(0.0, 0.0);
            var end1 = model.Instances.New<IfcCartesianPoint>(); end1.SetXY(4000.0, 0.0);
            polyLine.Points.Add(start); polyLine.Points.Add(end1);
            var end2 = model.Instances.New<IfcCartesianPoint>(); end2.SetXY(4000.0, 2000.0);
            polyLine.Points.Add(end2);

            var ifcShapeRepresentation2 = model.Instances.New<IfcShapeRepresentation>();
            ifcShapeRepresentation2.ContextOfItems = model.IfcProject.ModelContext();
            ifcShapeRepresentation2.RepresentationIdentifier = "Axis";
            ifcShapeRepresentation2.RepresentationType = "Curve2D";
            ifcShapeRepresentation2.Items.Add(polyLine);

            prodShape.Representations.Add(ifcShapeRepresentation2);
            return ifcMember;
        }

        /// <summary>
        /// Adds one connector block as an IfcBuildingElementPart in its own transaction, carrying
        /// label and description. It is attached and committed only when validation finds no error.
        /// Shear blocks are 200×200 mm in plan and 150 mm tall. Traction blocks are 100 mm along
        /// direction, 200 mm across and 450 mm tall. Both are centred on position.
        /// </summary>
        private void DrawConnection(XbimModel model, IfcBuilding building, Point3D position, Vector3D direction,
            bool isShear, string label, string description)
        {
            // Corners of a unit square in drawing order, closed by repeating the first; scaled by
            // Item1 along direction and Item2 across it.
            int[][] points = {new[] {-1, -1}, new[] {1, -1}, new[] {1, 1}, new[] {-1, 1}, new[] {-1, -1}};
            // Each tuple holds the half-size along direction, the half-size across it and the full
            // height, all in millimetres.
            var boltDimension = Tuple.Create(50, 100, 450);
            var shearDimension = Tuple.Create(100, 100, 150);
            var dimension = isShear ? shearDimension : boltDimension;
            // ortho is taken before direction is normalised; both are normalised next, so the
            // corners do not depend on direction's length.
            var ortho = direction.RotateOnAxes(new Vector3D(0, 0, 1), -Math.PI/2); 

            direction.Normalize();
            ortho.Normalize();

            // Offsets are already millimetres, so unlike positions they get no ×1000.
            Action<IfcCartesianPoint, double, double> setPoint = (p, x, y) =>
            {
                var val = new Point3D().Add(x,direction).Add(y,ortho);
                p.SetXY(val.X, val.Y);
            };

            using (
                var txn =
                    model.BeginTransaction("Create Connection"))
            {
                var connector = model.Instances.New<IfcBuildingElementPart>();
                connector.Name = label;
                connector.Description = description;
                connector.OwnerHistory.OwningUser = model.DefaultOwningUser;
                connector.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                var plFootPrint = model.Instances.New<IfcPolyline>();
                foreach (var point in points)
                {
                    // New runs the initializer at once, and each foreach iteration captures its
                    // own point.
                    plFootPrint.Points.Add(model.Instances.New<IfcCartesianPoint>(p => {
                        setPoint(p, point[0] * dimension.Item1, point[1] * dimension.Item2);
                    }));
                }

                var ifcFootPrint = model.Instances.New<IfcArbitraryClosedProfileDef>();
                ifcFootPrint.ProfileType = IfcProfileTypeEnum.AREA;
                ifcFootPrint.OuterCurve = plFootPrint;

                //model as a swept area solid
                var body = model.Instances.New<IfcExtrudedAreaSolid>();
                body.Depth = dimension.Item3;
                body.SweptArea = ifcFootPrint;

                body.ExtrudedDirection = model.Instances.New<IfcDirection>();
                body.ExtrudedDirection.SetXYZ(0, 0, 1);

                //parameters to insert the geometry in the model
                var origin = model.Instances.New<IfcCartesianPoint>();
                // Plan position goes on the body in millimetres; height is handled by the
                // placement below.
                origin.SetXYZ(position.X*1000, position.Y*1000, 0); 
                body.Position = model.Instances.New<IfcAxis2Placement3D>();
                body.Position.Location = origin;
                body.Position.RefDirection = model.Instances.New<IfcDirection>();
                body.Position.RefDirection.SetXYZ(1, 0, 0);
                body.Position.Axis = model.Instances.New<IfcDirection>();
                body.Position.Axis.SetXYZ(0, 0, 1);

                //Create a Definition shape to hold the geometry
                var shape = model.Instances.New<IfcShapeRepresentation>();
                shape.ContextOfItems = model.IfcProject.ModelContext();
                shape.RepresentationType = "SweptSolid";
                shape.RepresentationIdentifier = "Body";
                shape.Items.Add(body);

                //Create a Product Definition and add the model geometry to the wall
                var prodShape = model.Instances.New<IfcProductDefinitionShape>();
                prodShape.Representations.Add(shape);
                connector.Representation = prodShape;

                //now place the wall into the model
                var lp = model.Instances.New<IfcLocalPlacement>();
                var ax3d = model.Instances.New<IfcAxis2Placement3D>();
                var orig = model.Instances.New<IfcCartesianPoint>();
                // Lowering by half the height centres the block vertically on position: a traction
                // block at Z 0 spans -225 to +225 mm.
                orig.SetXYZ(0, 0, position.Z * 1000 - dimension.Item3/2);
                ax3d.Location = orig;
                ax3d.RefDirection = model.Instances.New<IfcDirection>();
                ax3d.RefDirection.SetXYZ(1, 0, 0);
                ax3d.Axis = model.Instances.New<IfcDirection>();
                ax3d.Axis.SetXYZ(0, 0, 1);
                
                lp.RelativePlacement = ax3d;
                connector.ObjectPlacement = lp;

                var ifcPresentationLayerAssignment = model.Instances.New<IfcPresentationLayerAssignment>();
                ifcPresentationLayerAssignment.Name = DefaultLayer;
                ifcPresentationLayerAssignment.AssignedItems.Add(shape);

                //Wall axis
                var polyLine = model.Instances.New<IfcPolyline>();
                var start = model.Instances.New<IfcCartesianPoint>();
                start.SetXY(0.0, 0.0);
                var end1 = model.Instances.New<IfcCartesianPoint>();
                end1.SetXY(4000.0, 0.0);
                polyLine.Points.Add(start);
                polyLine.Points.Add(end1);
                var end2 = model.Instances.New<IfcCartesianPoint>();
                end2.SetXY(4000.0, 2000.0);
                polyLine.Points.Add(end2);

                var ifcShapeRepresentation2 = model.Instances.New<IfcShapeRepresentation>();
                ifcShapeRepresentation2.ContextOfItems = model.IfcProject.ModelContext();
                ifcShapeRepresentation2.RepresentationIdentifier = "Axis";
                ifcShapeRepresentation2.RepresentationType = "Curve2D";
                ifcShapeRepresentation2.Items.Add(polyLine);

                prodShape.Representations.Add(ifcShapeRepresentation2);


                // On a validation error, the transaction is disposed without Commit and the method
                // simply returns.
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    building.AddElement(connector);
                    txn.Commit();
                }
            }




        }
        #region Create Floors

        /// <summary>
        /// Exports a floor as one IfcSlab and, if exportBeams survives the section check, its
        /// beams. Laminar and Xlam sections switch beam export off. FloorSectionBeams keeps the
        /// caller's value. Any other section leaves thickness at 0. Returns the slab reference
        /// whether or not it was committed.
        /// </summary>
        private IfcProduct CreateFloor(XbimModel model, IfcBuilding building, Floor floor, bool exportBeams)
        {
            double halfWidth;
            double halfHeight;

             double thickness = 0;
             FloorSectionBeams beams = null;
             var laminar = floor.FloorSection as FloorSectionLaminar;
             if (laminar != null)
             {
                 exportBeams = false;
                 thickness = laminar.Height;
             }
             else
             {
                 beams = floor.FloorSection as FloorSectionBeams;
                 if (beams != null)
                 {
                     // When beams are exported, the slab shrinks to a 40 mm deck and the section
                     // height is used only for its offset and for the beams.
                     thickness = beams.Height;
                 }
                 var xlam = floor.FloorSection as FloorSectionXlam;
                 if (xlam != null)
                 {
                     exportBeams = false;
                     thickness = xlam.Xlam.LayersTotalThickness;
                 }
             }


            IfcSlab ifcSlab = null;
            #region Things to do in the transaction

            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Floor"))
            {
                var origin = floor.Origin;
                var floorNormal = floor.GetFloorNormal();

                // The points are rotated about Origin so that the floor normal lines up with +Z.
                // The axis is Z × normal and the angle is negated to turn the normal back. The
                // outline can then be read from X and Y alone; a floor tilted 30° is turned back
                // by 30°.
                var angleZ = Vector3D.AngleBetween(new Vector3D(0, 0, 1), floorNormal);
                var rotationAxis = Vector3D.CrossProduct(new Vector3D(0, 0, 1), floorNormal);
                rotationAxis.Normalize();
                var transform = new RotateTransform3D(new AxisAngleRotation3D(rotationAxis,-angleZ), origin);


                ifcSlab = model.Instances.New<IfcSlab>();
                ifcSlab.Name = floor.Name;
                ifcSlab.OwnerHistory.OwningUser = model.DefaultOwningUser;
                ifcSlab.OwnerHistory.OwningApplication = model.DefaultOwningApplication;

                var plFootPrint = model.Instances.New<IfcPolyline>();
                // Appending the first point closes the outline, so Points must hold at least one
                // entry.
                foreach (var p in floor.Points.Concat(floor.Points[0].Yield()))
                {
                    var fp = model.Instances.New<IfcCartesianPoint>();
                    var transformed = transform.Transform(p);
                    // Outline coordinates are taken relative to Origin, in millimetres.
                    fp.SetXY((transformed.X - origin.X) * 1000, (transformed.Y - origin.Y) * 1000);
                    plFootPrint.Points.Add(fp);
                }

                var ifcFootPrint = model.Instances.New<IfcArbitraryClosedProfileDef>();
                ifcFootPrint.ProfileType = IfcProfileTypeEnum.AREA;
                ifcFootPrint.OuterCurve = plFootPrint;

                //model as a swept area solid
                var body = model.Instances.New<IfcExtrudedAreaSolid>();
                // The thickness is used unscaled, so it must already be in millimetres.
                body.Depth = exportBeams ? 40 : thickness; 
                body.SweptArea = ifcFootPrint;

                body.ExtrudedDirection = model.Instances.New<IfcDirection>();
                body.ExtrudedDirection.SetXYZ(0, 0, 1);

                //parameters to insert the geometry in the model
                var originPoint = model.Instances.New<IfcCartesianPoint>();
                // With thickness 200 and no beams, the body starts 100 below the origin height and
                // extrudes 200 along the normal. With beams, it starts 20 + 100 = 120 above and
                // extrudes 40.
                originPoint.SetXYZ(origin.X * 1000, origin.Y * 1000, exportBeams ? 20 + 0.5*thickness : -0.5*thickness);
                body.Position = model.Instances.New<IfcAxis2Placement3D>();
                body.Position.Location = originPoint;
                body.Position.RefDirection = model.Instances.New<IfcDirection>();
                body.Position.RefDirection.SetXYZ(1, 0, 0);
                body.Position.Axis = model.Instances.New<IfcDirection>();
                // The extrusion axis is the floor normal, so a sloping floor's solid follows its
                // plane even though its outline was flattened.
                body.Position.Axis.SetXYZ(floorNormal.X, floorNormal.Y, floorNormal.Z);

                //Create a Definition shape to hold the geometry
                var shape = model.Instances.New<IfcShapeRepresentation>();
                shape.ContextOfItems = model.IfcProject.ModelContext();
                shape.RepresentationType = "SweptSolid";
                shape.RepresentationIdentifier = "Body";
                shape.Items.Add(body);

                //Create a Product Definition and add the model geometry to the wall
                var prodShape = model.Instances.New<IfcProductDefinitionShape>();
                prodShape.Representations.Add(shape);
                ifcSlab.Representation = prodShape;

                //now place the wall into the model
                var lp = model.Instances.New<IfcLocalPlacement>();
                var ax3d = model.Instances.New<IfcAxis2Placement3D>();

                var orig = model.Instances.New<IfcCartesianPoint>();            
                // The placement contributes only the height; plan position sits on the body.
                orig.SetXYZ(0, 0, 1000 * floor.Origin.Z);
                ax3d.Location = orig;
                ax3d.RefDirection = model.Instances.New<IfcDirection>();
                ax3d.RefDirection.SetXYZ(1, 0, 0);
                ax3d.Axis = model.Instances.New<IfcDirection>();
                ax3d.Axis.SetXYZ(0, 0, 1);
                lp.RelativePlacement = ax3d;
                ifcSlab.ObjectPlacement = lp;

                // Set material
                var material = model.Instances.New<IfcMaterial>();
                material.Name = floor.FloorSection.Name;
                var rel = model.Instances.New<IfcRelAssociatesMaterial>();
                rel.RelatingMaterial = material;
                rel.RelatedObjects.Add(ifcSlab);

                var ifcPresentationLayerAssignment = model.Instances.New<IfcPresentationLayerAssignment>();
                ifcPresentationLayerAssignment.Name = DefaultLayer;
                ifcPresentationLayerAssignment.AssignedItems.Add(shape);

                //Wall axis
                var polyLine = model.Instances.New<IfcPolyline>();
                var start = model.Instances.New<IfcCartesianPoint>();; start.SetXY(0.0, 0.0);
                var end1 = model.Instances.New<IfcCartesianPoint>(); end1.SetXY(4000.0, 0.0);
                polyLine.Points.Add(start); polyLine.Points.Add(end1);
                var end2 = model.Instances.New<IfcCartesianPoint>(); end2.SetXY(4000.0, 2000.0);
                polyLine.Points.Add(end2);

                var ifcShapeRepresentation2 = model.Instances.New<IfcShapeRepresentation>();
                ifcShapeRepresentation2.ContextOfItems = model.IfcProject.ModelContext();
                ifcShapeRepresentation2.RepresentationIdentifier = "Axis";
                ifcShapeRepresentation2.RepresentationType = "Curve2D";
                ifcShapeRepresentation2.Items.Add(polyLine);

                prodShape.Representations.Add(ifcShapeRepresentation2);

                // When validation reports errors, the slab is neither attached nor committed, yet
                // the reference is still returned.
                if (model.Validate(txn.Modified(), Console.Out) == 0)
                {
                    building.AddElement(ifcSlab);
                    txn.Commit();
                }

            }
            #endregion

            // True here only for a FloorSectionBeams floor with beam export requested, so beams is
            // non-null.
            if (exportBeams)
            {
                // Section sizes in millimetres become half-sizes in metres.
                halfWidth = beams.Base / 1000.0 / 2.0;
                halfHeight = beams.Height / 1000.0 / 2.0;

                // EnumerateFloorBeams receives the section Width in metres and yields an index and
                // a segment. Each beam gets its own transaction, is named "floor name - index" and
                // takes the section's material. A beam that fails validation is skipped without
                // affecting the others.
                floor.EnumerateFloorBeams(floor.FloorSection.Width / 1000.0)
                    .ForEach(
                        (i, s) =>
                        {
                            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Floor beam"))
                            {
                                // The half-sizes fill the overload's slots in the same crossed
                                // order as CreateBeam(Beam), so the section height ends up
                                // vertical.
                                var beam = CreateBeam(model, s, halfWidth, halfHeight,
                                    string.Format("{0} - {1}", floor.Name, i), beams.Material.Name);

                                if (model.Validate(txn.Modified(), Console.Out) == 0)
                                {
                                    building.AddElement(beam);
                                    txn.Commit();
                                }

                            }
                           
                        });
            }



            return ifcSlab;
        }



        #endregion

        /// <summary>
        /// Attaches a sample element quantity and a sample property set to wall in one transaction.
        /// Both use the project's owner history, so CreateandInitModel must have run. Nothing here
        /// is validated before the commit.
        /// </summary>
        private static void AddPropertiesToElement(XbimModel model, IfcWallStandardCase wall)
        {
            using (XbimReadWriteTransaction txn = model.BeginTransaction("Create Wall"))
            {
                IfcOwnerHistory ifcOwnerHistory = model.IfcProject.OwnerHistory; ;

                //Properties
                CreateElementQuantity(model, wall, ifcOwnerHistory);

                CreateSimpleProperty(model, wall, ifcOwnerHistory);

                txn.Commit();
            }
        }

        /// <summary>
        /// Creates twenty sample properties covering single, enumerated, bounded, table, list and
        /// reference values, gathers them into one property set and relates it to wall. Each New
        /// call runs its local-function initializer at once. Every value an initializer reads must
        /// already be assigned above its call, which the compiler enforces.
        /// </summary>
        private static void CreateSimpleProperty(XbimModel model, IfcWallStandardCase wall, IfcOwnerHistory ifcOwnerHistory)
        {
            //single property
            var ifcPropertySingleValue = model.Instances.New<IfcPropertySingleValue>(InitSingleValue);
            // Local functions can be declared after the New call that uses them; only the locals
            // they read must be assigned before that call.
            void InitSingleValue(IfcPropertySingleValue psv)
            {
                psv.Name = "IfcPropertySingleValue:Time";
                psv.Description = "";
                psv.NominalValue = new IfcTimeMeasure(150.0);
                psv.Unit = model.Instances.New<IfcSIUnit>(InitTimeUnit);
            }

            void InitTimeUnit(IfcSIUnit siu)
            {
                siu.UnitType = IfcUnitEnum.TIMEUNIT;
                siu.Name = IfcSIUnitName.SECOND;
                siu.Dimensions = model.Instances.New<IfcDimensionalExponents>(new InitProperties<IfcDimensionalExponents>(de => {
                    de.LengthExponent = 0;
                    de.MassExponent = 0;
                    de.TimeExponent = 1;
                    de.ElectricCurrentExponent = 0;
                    de.ThermodynamicTemperatureExponent = 0;
                    de.AmountOfSubstanceExponent = 0;
                    de.LuminousIntensityExponent = 0;
                }));
            }

            //enumerated property
            var ifcPropertyEnumeratedValue = model.Instances.New<IfcPropertyEnumeratedValue>(InitEnumeratedValue);
            void InitEnumeratedValue(IfcPropertyEnumeratedValue pev)
            {
                pev.Name = "IfcPropertyEnumeratedValue:Music";
                pev.EnumerationReference = model.Instances.New<IfcPropertyEnumeration>(InitNotesEnumeration);
                pev.EnumerationValues.Add(new IfcLabel("Do"));
                pev.EnumerationValues.Add(new IfcLabel("Re"));
                pev.EnumerationValues.Add(new IfcLabel("Mi"));
            }

            void InitNotesEnumeration(IfcPropertyEnumeration pe)
            {
                pe.Name = "Notes";
                pe.EnumerationValues.Add(new IfcLabel("Do"));
                pe.EnumerationValues.Add(new IfcLabel("Re"));
                pe.EnumerationValues.Add(new IfcLabel("Mi"));
                pe.EnumerationValues.Add(new IfcLabel("Fa"));
                pe.EnumerationValues.Add(new IfcLabel("So"));
                pe.EnumerationValues.Add(new IfcLabel("La"));
                pe.EnumerationValues.Add(new IfcLabel("Ti"));
            }

            //bounded property
            var ifcPropertyBoundedValue = model.Instances.New<IfcPropertyBoundedValue>(InitBoundedValue);
            void InitBoundedValue(IfcPropertyBoundedValue pbv)
            {
                pbv.Name = "IfcPropertyBoundedValue:Mass";
                pbv.Description = "";
                pbv.UpperBoundValue = new IfcMassMeasure(5000.0);
                pbv.LowerBoundValue = new IfcMassMeasure(1000.0);
                pbv.Unit = model.Instances.New<IfcSIUnit>(InitMassUnit);
            }

            void InitMassUnit(IfcSIUnit siu)
            {
                // GRAM with the KILO prefix expresses kilograms, and MassExponent 1 gives the
                // matching dimension.
                siu.UnitType = IfcUnitEnum.MASSUNIT;
                siu.Name = IfcSIUnitName.GRAM;
                siu.Prefix = IfcSIPrefix.KILO;
                siu.Dimensions = model.Instances.New<IfcDimensionalExponents>(new InitProperties<IfcDimensionalExponents>(de => {
                    de.LengthExponent = 0;
                    de.MassExponent = 1;
                    de.TimeExponent = 0;
                    de.ElectricCurrentExponent = 0;
                    de.ThermodynamicTemperatureExponent = 0;
                    de.AmountOfSubstanceExponent = 0;
                    de.LuminousIntensityExponent = 0;
                }));
            }

            //table property
            var definingValues = new List<IfcReal> { new IfcReal(100.0), new IfcReal(200.0), new IfcReal(400.0), new IfcReal(800.0), new IfcReal(1600.0), new IfcReal(3200.0) };
            var definedValues = new List<IfcReal> { new IfcReal(20.0), new IfcReal(42.0), new IfcReal(46.0), new IfcReal(56.0), new IfcReal(60.0), new IfcReal(65.0) };
            var ifcPropertyTableValue = model.Instances.New<IfcPropertyTableValue>(InitTableValue);
            void InitTableValue(IfcPropertyTableValue ptv)
            {
                ptv.Name = "IfcPropertyTableValue:Sound";
                foreach (var v in definingValues)
                {
                    ptv.DefiningValues.Add(v);
                }
                foreach (var v in definedValues)
                {
                    ptv.DefinedValues.Add(v);
                }
                ptv.DefinedUnit = model.Instances.New<IfcContextDependentUnit>(InitSoundUnit);
            }
            void InitSoundUnit(IfcContextDependentUnit cd)
            {
                // All exponents are zero, so the unit is dimensionless; it is typed FREQUENCYUNIT
                // and named dB.
                cd.Dimensions = model.Instances.New<IfcDimensionalExponents>(new InitProperties<IfcDimensionalExponents>(de => {
                    de.LengthExponent = 0;
                    de.MassExponent = 0;
                    de.TimeExponent = 0;
                    de.ElectricCurrentExponent = 0;
                    de.ThermodynamicTemperatureExponent = 0;
                    de.AmountOfSubstanceExponent = 0;
                    de.LuminousIntensityExponent = 0;
                }));
                cd.UnitType = IfcUnitEnum.FREQUENCYUNIT;
                cd.Name = "dB";
            }

            //list property
            var listValues = new List<IfcLabel> { new IfcLabel("Red"), new IfcLabel("Green"), new IfcLabel("Blue"), new IfcLabel("Pink"), new IfcLabel("White"), new IfcLabel("Black") };
            var ifcPropertyListValue = model.Instances.New<IfcPropertyListValue>(InitListValue);
            void InitListValue(IfcPropertyListValue plv)
            {
                plv.Name = "IfcPropertyListValue:Colours";
                foreach (var v in listValues)
                {
                    plv.ListValues.Add(v);
                }
            }

            //IFC material property
            var ifcMaterial = model.Instances.New<IfcMaterial>(new InitProperties<IfcMaterial>(m => { m.Name = "Brick"; }));
            var ifcPrValueMaterial = model.Instances.New<IfcPropertyReferenceValue>(InitMaterialReference);
            void InitMaterialReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Material";
                prv.PropertyReference = ifcMaterial;
            }

            //IFC person property
            var ifcPrValuePerson = model.Instances.New<IfcPropertyReferenceValue>(InitPersonReference);
            void InitPersonReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Person";
                // Refers to the person of the project owner history's owning user, which
                // CreateandInitModel filled from the customer name.
                prv.PropertyReference = ifcOwnerHistory.OwningUser.ThePerson;
            }

            //IFC date Time property
            var ifcDateAndTime = model.Instances.New<IfcDateAndTime>(InitDateAndTime);
            // One date-and-time instance is shared: its DateComponent and TimeComponent are also
            // referenced by the separate Date and Time properties below.
            void InitDateAndTime(IfcDateAndTime dt)
            {
                dt.DateComponent = model.Instances.New<IfcCalendarDate>(new InitProperties<IfcCalendarDate>(cd => { cd.DayComponent = 25; cd.MonthComponent = 03; cd.YearComponent = 2013; }));
                dt.TimeComponent = model.Instances.New<IfcLocalTime>(new InitProperties<IfcLocalTime>(lt => { lt.HourComponent = 10; lt.MinuteComponent = 30; lt.SecondComponent = 0; }));
            }
            var ifcPrValueDateTime = model.Instances.New<IfcPropertyReferenceValue>(InitDateTimeReference);
            void InitDateTimeReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:DateAndTime";
                prv.PropertyReference = ifcDateAndTime;
            }

            //IFC material list property
            var ifcMaterialList = model.Instances.New<IfcMaterialList>(InitMaterialList);
            void InitMaterialList(IfcMaterialList ml)
            {
                ml.Materials.Add(ifcMaterial);
                ml.Materials.Add(model.Instances.New<IfcMaterial>(new InitProperties<IfcMaterial>(m => { m.Name = "Cavity"; })));
                ml.Materials.Add(model.Instances.New<IfcMaterial>(new InitProperties<IfcMaterial>(m => { m.Name = "Block"; })));
            }

            var ifcPrValueMatList = model.Instances.New<IfcPropertyReferenceValue>(InitMaterialListReference);
            void InitMaterialListReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:MaterialList";
                prv.PropertyReference = ifcMaterialList;
            }

            //IFC organization property
            var ifcPrValueOrg = model.Instances.New<IfcPropertyReferenceValue>(InitOrganizationReference);
            void InitOrganizationReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Organization";
                prv.PropertyReference = ifcOwnerHistory.OwningUser.TheOrganization;
            }

            //IFC date property
            var ifcPrValueDate = model.Instances.New<IfcPropertyReferenceValue>(InitDateReference);
            void InitDateReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Date";
                prv.PropertyReference = ifcDateAndTime.DateComponent;
            }

            //IFC time property
            var ifcPrValueTime = model.Instances.New<IfcPropertyReferenceValue>(InitTimeReference);
            void InitTimeReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Time";
                prv.PropertyReference = ifcDateAndTime.TimeComponent;
            }

            //IFC person/organization property
            var ifcPrValuePersonOrg = model.Instances.New<IfcPropertyReferenceValue>(InitPersonOrgReference);
            void InitPersonOrgReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:PersonOrganization";
                prv.PropertyReference = ifcOwnerHistory.OwningUser;
            }

            //IFC material layer property
            var ifcMaterialLayer = model.Instances.New<IfcMaterialLayer>(InitMaterialLayer);
            void InitMaterialLayer(IfcMaterialLayer ml)
            {
                ml.Material = ifcMaterial;
                ml.LayerThickness = 100.0;
            }

            var ifcPrValueMatLayer = model.Instances.New<IfcPropertyReferenceValue>(InitMaterialLayerReference);
            void InitMaterialLayerReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:MaterialLayer";
                prv.PropertyReference = ifcMaterialLayer;
            }

            //IFC document reference property
            var ifcDocumentReference = model.Instances.New<IfcDocumentReference>(new InitProperties<IfcDocumentReference>(dr => {
                dr.Name = "Document";
                dr.Location = "c://Documents//TheDoc.Txt";
            }));
            var ifcPrValueRef = model.Instances.New<IfcPropertyReferenceValue>(InitDocumentReference);
            void InitDocumentReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Document";
                prv.PropertyReference = ifcDocumentReference;
            }

            //IFC time series
            var ifcTimeSeries = model.Instances.New<IfcRegularTimeSeries>(InitTimeSeries);
            void InitTimeSeries(IfcRegularTimeSeries ts)
            {
                ts.Name = "Regular Time Series";
                ts.Description = "Time series of events";
                ts.StartTime = model.Instances.New<IfcCalendarDate>(new InitProperties<IfcCalendarDate>(cd => { cd.DayComponent = 1; cd.MonthComponent = 1; cd.YearComponent = 2013; }));
                ts.EndTime = model.Instances.New<IfcCalendarDate>(new InitProperties<IfcCalendarDate>(cd => { cd.DayComponent = 1; cd.MonthComponent = 3; cd.YearComponent = 2013; }));
                ts.TimeSeriesDataType = IfcTimeSeriesDataTypeEnum.CONTINUOUS;
                ts.DataOrigin = IfcDataOriginEnum.MEASURED;
                ts.TimeStep = 604800;
            }

            var ifcPrValueTimeSeries = model.Instances.New<IfcPropertyReferenceValue>(InitTimeSeriesReference);
            void InitTimeSeriesReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:TimeSeries";
                prv.PropertyReference = ifcTimeSeries;
            }

            //IFC Address
            var ifcAddress = model.Instances.New<IfcPostalAddress>(new InitProperties<IfcPostalAddress>(a => {
                a.InternalLocation = "Room 101";
                a.SetAddressLines(new[] { "1 Sample Street", "Sample District" });
                a.Town = "Sampletown";
                a.PostalCode = "AB01 2CD";
            }));
            var ifcPrValueAddress = model.Instances.New<IfcPropertyReferenceValue>(InitAddressReference);
            void InitAddressReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Address";
                prv.PropertyReference = ifcAddress;
            }

            //IFC telecom
            var ifcTelecomAddress = model.Instances.New<IfcTelecomAddress>(new InitProperties<IfcTelecomAddress>(a => {
                a.SetTelephoneNumbers(new[] { "00000 0000000" });
                a.SetElectronicMailAddress(new[] { "contact@works.example" });
            }));
            var ifcPrValueTelecom = model.Instances.New<IfcPropertyReferenceValue>(InitTelecomReference);
            void InitTelecomReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:Telecom";
                prv.PropertyReference = ifcTelecomAddress;
            }

            //Cost value
            var ifcCostValue = model.Instances.New<IfcCostValue>(InitCostValue);
            void InitCostValue(IfcCostValue cv)
            {
                cv.Name = "Cost Value";
                cv.Description = "";
                cv.Value = new IfcMonetaryMeasure(155);
                cv.ApplicableDate = model.Instances.New<IfcCalendarDate>(new InitProperties<IfcCalendarDate>(cd => { cd.DayComponent = 2; cd.MonthComponent = 2; cd.YearComponent = 2013; }));
                cv.FixedUntilDate = model.Instances.New<IfcCalendarDate>(new InitProperties<IfcCalendarDate>(cd => { cd.DayComponent = 31; cd.MonthComponent = 12; cd.YearComponent = 2013; }));
                cv.CostType = "Annual rate of return";
                cv.Condition = "";
            }

            var ifcPrValueCostValue = model.Instances.New<IfcPropertyReferenceValue>(InitCostValueReference);
            void InitCostValueReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:CostValue";
                prv.PropertyReference = ifcCostValue;
            }

            //IFC Environnmental impact
            var ifcEnvironmentalImpactValue = model.Instances.New<IfcEnvironmentalImpactValue>(InitEnvironmentalImpact);
            void InitEnvironmentalImpact(IfcEnvironmentalImpactValue cv)
            {
                cv.Name = "Environmental Impact";
                cv.Description = "";
                // The measure is 111 in the METRE unit built by InitImpactUnit.
                cv.Value = model.Instances.New<IfcMeasureWithUnit>(InitImpactMeasure);
                cv.ApplicableDate = model.Instances.New<IfcCalendarDate>(new InitProperties<IfcCalendarDate>(cd => { cd.DayComponent = 2; cd.MonthComponent = 2; cd.YearComponent = 2013; }));
                cv.FixedUntilDate = model.Instances.New<IfcCalendarDate>(new InitProperties<IfcCalendarDate>(cd => { cd.DayComponent = 31; cd.MonthComponent = 12; cd.YearComponent = 2013; }));
                cv.ImpactType = "Embodied energy";
                cv.Category = IfcEnvironmentalImpactCategoryEnum.MANUFACTURE;
            }
            void InitImpactMeasure(IfcMeasureWithUnit mwu)
            {
                mwu.ValueComponent = new IfcReal(111);
                mwu.UnitComponent = model.Instances.New<IfcSIUnit>(InitImpactUnit);
            }

            void InitImpactUnit(IfcSIUnit siu)
            {
                siu.UnitType = IfcUnitEnum.LENGTHUNIT;
                siu.Name = IfcSIUnitName.METRE;
                siu.Dimensions = model.Instances.New<IfcDimensionalExponents>(new InitProperties<IfcDimensionalExponents>(de => {
                    de.LengthExponent = 1;
                    de.MassExponent = 0;
                    de.TimeExponent = 0;
                    de.ElectricCurrentExponent = 0;
                    de.ThermodynamicTemperatureExponent = 0;
                    de.AmountOfSubstanceExponent = 0;
                    de.LuminousIntensityExponent = 0;
                }));
            }

            var ifcPrValueEnvironmentalImpact = model.Instances.New<IfcPropertyReferenceValue>(InitEnvironmentalImpactReference);
            void InitEnvironmentalImpactReference(IfcPropertyReferenceValue prv)
            {
                prv.Name = "IfcPropertyReferenceValue:EnvironmentalImpact";
                prv.PropertyReference = ifcEnvironmentalImpactValue;
            }
            //IFC property set
            var ifcPropertySet = model.Instances.New<IfcPropertySet>(InitPropertySet);
            // The order of these additions is the order of HasProperties. All twenty values must
            // already exist, since this initializer reads them.
            void InitPropertySet(IfcPropertySet ps)
            {
                ps.OwnerHistory = ifcOwnerHistory;
                ps.Name = "Test:IfcPropertySet";
                ps.Description = "Property Set";
                ps.HasProperties.Add(ifcPropertySingleValue);
                ps.HasProperties.Add(ifcPropertyEnumeratedValue);
                ps.HasProperties.Add(ifcPropertyBoundedValue);
                ps.HasProperties.Add(ifcPropertyTableValue);
                ps.HasProperties.Add(ifcPropertyListValue);
                ps.HasProperties.Add(ifcPrValueMaterial);
                ps.HasProperties.Add(ifcPrValuePerson);
                ps.HasProperties.Add(ifcPrValueDateTime);
                ps.HasProperties.Add(ifcPrValueMatList);
                ps.HasProperties.Add(ifcPrValueOrg);
                ps.HasProperties.Add(ifcPrValueDate);
                ps.HasProperties.Add(ifcPrValueTime);
                ps.HasProperties.Add(ifcPrValuePersonOrg);
                ps.HasProperties.Add(ifcPrValueMatLayer);
                ps.HasProperties.Add(ifcPrValueRef);
                ps.HasProperties.Add(ifcPrValueTimeSeries);
                ps.HasProperties.Add(ifcPrValueAddress);
                ps.HasProperties.Add(ifcPrValueTelecom);
                ps.HasProperties.Add(ifcPrValueCostValue);
                ps.HasProperties.Add(ifcPrValueEnvironmentalImpact);

            }

            //IFC relationdefintion
            model.Instances.New<IfcRelDefinesByProperties>(InitPropertyAssociation);
            void InitPropertyAssociation(IfcRelDefinesByProperties rdbp)
            {
                rdbp.OwnerHistory = ifcOwnerHistory;
                rdbp.Name = "Property Association";
                rdbp.Description = "IfcPropertySet associated to wall";
                rdbp.RelatedObjects.Add(wall);
                rdbp.RelatingPropertyDefinition = ifcPropertySet;
            }
        }

        /// <summary>
        /// Creates one area quantity of 100.0 in square millimetres, MILLI on SQUARE_METRE with
        /// length exponent 2. It wraps the quantity in an IfcElementQuantity and relates it to
        /// wall. Here, lambdas go straight to New instead of named local functions.
        /// </summary>
        private static void CreateElementQuantity(XbimModel model, IfcWallStandardCase wall, IfcOwnerHistory ifcOwnerHistory)
        {
            var ifcQuantityArea = model.Instances.New<IfcQuantityArea>(qa => {
                qa.Name = "IfcQuantityArea:Area";
                qa.Description = "";
                qa.Unit = model.Instances.New<IfcSIUnit>(siu => {
                    siu.UnitType = IfcUnitEnum.AREAUNIT;
                    siu.Prefix = IfcSIPrefix.MILLI;
                    siu.Name = IfcSIUnitName.SQUARE_METRE;
                    siu.Dimensions = model.Instances.New<IfcDimensionalExponents>(de => {
                        de.LengthExponent = 2;
                        de.MassExponent = 0;
                        de.TimeExponent = 0;
                        de.ElectricCurrentExponent = 0;
                        de.ThermodynamicTemperatureExponent = 0;
                        de.AmountOfSubstanceExponent = 0;
                        de.LuminousIntensityExponent = 0;
                    });
                });
                qa.AreaValue = 100.0;
            });
            var ifcElementQuantity = model.Instances.New<IfcElementQuantity>(eq =>
            {
                eq.OwnerHistory = ifcOwnerHistory;
                eq.Name = "Test:IfcElementQuantity";
                eq.Description = "Measurement quantity";
                eq.Quantities.Add(ifcQuantityArea);
            });
            model.Instances.New<IfcRelDefinesByProperties>(rdbp =>
            {
                rdbp.OwnerHistory = ifcOwnerHistory;
                rdbp.Name = "Area Association";
                rdbp.Description = "IfcElementQuantity associated to wall";
                rdbp.RelatedObjects.Add(wall);
                rdbp.RelatingPropertyDefinition = ifcElementQuantity;
            }
            );
        }

    }
}
