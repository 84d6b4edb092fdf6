// Stand-in for the external spreadsheet library: the parts that ClosedXML does not hold (charts, threaded comments),
// written to and read from the xlsx package with DocumentFormat.OpenXml. Written from the calls that src/ makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.XlsIO.Implementation.Charts;
using Syncfusion.XlsIO.Implementation.Shapes;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using S = DocumentFormat.OpenXml.Spreadsheet;
using TC = DocumentFormat.OpenXml.Office2019.Excel.ThreadedComments;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>Reads and writes the charts and threaded comments of a workbook's sheets in an xlsx package.</summary>
    internal static class OpenXmlParts
    {
        private const long EmuPerPixel = 9525;
        private const string ChartUri = "http://schemas.openxmlformats.org/drawingml/2006/chart";

        /// <summary>Reads the charts and threaded comments of the xlsx bytes into the opened workbook's sheets.</summary>
        internal static void Read(WorkbookImpl workbook, byte[] xlsx)
        {
            using (MemoryStream stream = new MemoryStream(xlsx, false))
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(stream, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                Dictionary<string, string> people = new Dictionary<string, string>();
                foreach (WorkbookPersonPart personPart in workbookPart.WorkbookPersonParts)
                {
                    foreach (TC.Person person in personPart.PersonList?.Elements<TC.Person>() ?? Enumerable.Empty<TC.Person>())
                    {
                        if (person.Id?.Value != null)
                        {
                            people[person.Id.Value] = person.DisplayName?.Value;
                        }
                    }
                }
                foreach (KeyValuePair<WorksheetImpl, WorksheetPart> pair in SheetParts(workbook, workbookPart))
                {
                    if (pair.Value.DrawingsPart != null)
                    {
                        ReadDrawing(pair.Key, pair.Value.DrawingsPart);
                    }
                    foreach (WorksheetThreadedCommentsPart part in pair.Value.WorksheetThreadedCommentsParts)
                    {
                        ReadThreads(pair.Key, part, people);
                    }
                }
            }
        }

        /// <summary>Writes the workbook's charts and threaded comments into the xlsx bytes that ClosedXML saved, and returns the new bytes.</summary>
        internal static byte[] Write(WorkbookImpl workbook, byte[] xlsx)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(xlsx, 0, xlsx.Length);
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(stream, true))
                {
                    WorkbookPart workbookPart = document.WorkbookPart;
                    List<KeyValuePair<WorksheetImpl, WorksheetPart>> sheets = SheetParts(workbook, workbookPart);

                    // Parts from an earlier save are replaced by the ones made from the sheets' current state.
                    workbookPart.DeleteParts(workbookPart.WorkbookPersonParts.ToList());
                    foreach (KeyValuePair<WorksheetImpl, WorksheetPart> pair in sheets)
                    {
                        pair.Value.DeleteParts(pair.Value.WorksheetThreadedCommentsParts.ToList());
                        RemoveCharts(pair.Value);
                    }

                    Dictionary<string, string> people = new Dictionary<string, string>();
                    foreach (KeyValuePair<WorksheetImpl, WorksheetPart> pair in sheets)
                    {
                        List<ChartShapeImpl> charts = pair.Key.ShapeList.OfType<ChartShapeImpl>().ToList();
                        if (charts.Count > 0)
                        {
                            WriteCharts(pair.Key, pair.Value, charts);
                        }
                        if (pair.Key.ThreadList.Count > 0)
                        {
                            WriteThreads(pair.Key, pair.Value, people);
                        }
                    }
                    if (people.Count > 0)
                    {
                        WorkbookPersonPart personPart = workbookPart.AddNewPart<WorkbookPersonPart>();
                        personPart.PersonList = new TC.PersonList(people.Select(p => new TC.Person
                        {
                            DisplayName = p.Key,
                            Id = p.Value,
                            UserId = p.Key,
                            ProviderId = "None"
                        }));
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>Pairs each sheet of the workbook with its worksheet part, by sheet name.</summary>
        private static List<KeyValuePair<WorksheetImpl, WorksheetPart>> SheetParts(WorkbookImpl workbook, WorkbookPart workbookPart)
        {
            List<KeyValuePair<WorksheetImpl, WorksheetPart>> result = new List<KeyValuePair<WorksheetImpl, WorksheetPart>>();
            foreach (S.Sheet sheet in workbookPart.Workbook.Sheets.Elements<S.Sheet>())
            {
                WorksheetImpl impl = WorksheetHelper.FindSheet(workbook, sheet.Name?.Value);
                if (impl != null && sheet.Id?.Value != null && workbookPart.GetPartById(sheet.Id.Value) is WorksheetPart part)
                {
                    result.Add(new KeyValuePair<WorksheetImpl, WorksheetPart>(impl, part));
                }
            }
            return result;
        }

        // ---------------------------------------------------------------- threaded comments

        private static void WriteThreads(WorksheetImpl sheet, WorksheetPart worksheetPart, Dictionary<string, string> people)
        {
            TC.ThreadedComments root = new TC.ThreadedComments();
            Dictionary<ThreadedCommentImpl, string> ids = new Dictionary<ThreadedCommentImpl, string>();
            foreach (ThreadedCommentImpl thread in sheet.ThreadList.Items.OrderBy(t => t.RowIndex).ThenBy(t => t.ColumnIndex))
            {
                string reference = WorksheetHelper.CellName(thread.RowIndex, thread.ColumnIndex);
                string threadId = NewId();
                ids[thread] = threadId;
                TC.ThreadedComment element = ThreadElement(thread, reference, threadId, null, people);
                element.Done = thread.IsResolved;
                root.Append(element);
                foreach (ThreadedCommentImpl reply in thread.ReplyList.Items)
                {
                    root.Append(ThreadElement(reply, reference, NewId(), threadId, people));
                }
            }
            WorksheetThreadedCommentsPart part = worksheetPart.AddNewPart<WorksheetThreadedCommentsPart>();
            part.ThreadedComments = root;
            WriteLegacyNotes(worksheetPart, ids);
        }

        /// <summary>
        /// Writes a note for each thread (author "tc=" and the thread's id, text of the thread and its replies) so that
        /// readers without threaded comments show it. A cell that already has a note keeps only that note.
        /// </summary>
        private static void WriteLegacyNotes(WorksheetPart worksheetPart, Dictionary<ThreadedCommentImpl, string> ids)
        {
            WorksheetCommentsPart commentsPart = worksheetPart.WorksheetCommentsPart ?? worksheetPart.AddNewPart<WorksheetCommentsPart>();
            if (commentsPart.Comments == null)
            {
                commentsPart.Comments = new S.Comments(new S.Authors(), new S.CommentList());
            }
            S.Comments comments = commentsPart.Comments;
            S.Authors authors = comments.Authors ?? comments.PrependChild(new S.Authors());
            S.CommentList list = comments.CommentList ?? comments.AppendChild(new S.CommentList());
            HashSet<string> taken = new HashSet<string>(list.Elements<S.Comment>().Select(c => c.Reference?.Value), StringComparer.OrdinalIgnoreCase);

            S.Worksheet worksheet = worksheetPart.Worksheet;
            S.LegacyDrawing legacy = worksheet.GetFirstChild<S.LegacyDrawing>();
            VmlDrawingPart vmlPart = legacy?.Id?.Value != null ? worksheetPart.GetPartById(legacy.Id.Value) as VmlDrawingPart : null;
            XNamespace v = "urn:schemas-microsoft-com:vml";
            XNamespace o = "urn:schemas-microsoft-com:office:office";
            XNamespace x = "urn:schemas-microsoft-com:office:excel";
            XDocument vml;
            if (vmlPart != null)
            {
                using (Stream stream = vmlPart.GetStream())
                {
                    vml = XDocument.Load(stream);
                }
            }
            else
            {
                vmlPart = worksheetPart.AddNewPart<VmlDrawingPart>();
                vml = new XDocument(new XElement("xml",
                    new XAttribute(XNamespace.Xmlns + "v", v.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "o", o.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "x", x.NamespaceName)));
                legacy = new S.LegacyDrawing { Id = worksheetPart.GetIdOfPart(vmlPart) };
                InsertInOrder(worksheet, legacy, e =>
                    e is S.LegacyDrawingHeaderFooter || e is S.DrawingHeaderFooter || e is S.Picture || e is S.OleObjects
                    || e is S.Controls || e is S.WebPublishItems || e is S.TableParts || e is S.WorksheetExtensionList);
            }
            XElement rootElement = vml.Root;
            if (!rootElement.Elements(v + "shapetype").Any(e => (string)e.Attribute("id") == "_x0000_t202"))
            {
                rootElement.AddFirst(new XElement(v + "shapetype",
                    new XAttribute("id", "_x0000_t202"), new XAttribute("coordsize", "21600,21600"), new XAttribute(o + "spt", "202"),
                    new XAttribute("path", "m,l,21600r21600,l21600,xe"),
                    new XElement(v + "stroke", new XAttribute("joinstyle", "miter")),
                    new XElement(v + "path", new XAttribute("gradientshapeok", "t"), new XAttribute(o + "connecttype", "rect"))));
            }
            int shapeNumber = rootElement.Elements(v + "shape")
                .Select(e => int.TryParse(((string)e.Attribute("id") ?? string.Empty).Replace("_x0000_s", string.Empty), out int n) ? n : 0)
                .DefaultIfEmpty(1024).Max();

            foreach (KeyValuePair<ThreadedCommentImpl, string> pair in ids)
            {
                ThreadedCommentImpl thread = pair.Key;
                string reference = WorksheetHelper.CellName(thread.RowIndex, thread.ColumnIndex);
                if (!taken.Add(reference))
                {
                    continue;
                }
                authors.Append(new S.Author("tc=" + pair.Value));
                string text = "[Threaded comment]\n\nComment:\n    " + thread.Text
                    + string.Concat(thread.ReplyList.Items.Select(r => "\nReply:\n    " + r.Text));
                list.Append(new S.Comment(new S.CommentText(new S.Text(text) { Space = SpaceProcessingModeValues.Preserve }))
                {
                    Reference = reference,
                    AuthorId = (uint)(authors.ChildElements.Count - 1),
                    ShapeId = 0
                });
                int row = thread.RowIndex - 1;
                int column = thread.ColumnIndex - 1;
                int top = Math.Max(0, row - 1);
                rootElement.Add(new XElement(v + "shape",
                    new XAttribute("id", "_x0000_s" + (++shapeNumber)),
                    new XAttribute("type", "#_x0000_t202"),
                    new XAttribute("style", "position:absolute;width:144pt;height:59.25pt;z-index:1;visibility:hidden"),
                    new XAttribute("fillcolor", "#ffffe1"),
                    new XAttribute(o + "insetmode", "auto"),
                    new XElement(v + "fill", new XAttribute("color2", "#ffffe1")),
                    new XElement(v + "shadow", new XAttribute("on", "t"), new XAttribute("color", "black"), new XAttribute("obscured", "t")),
                    new XElement(v + "path", new XAttribute(o + "connecttype", "none")),
                    new XElement(v + "textbox"),
                    new XElement(x + "ClientData", new XAttribute("ObjectType", "Note"),
                        new XElement(x + "MoveWithCells"),
                        new XElement(x + "SizeWithCells"),
                        new XElement(x + "Anchor", string.Format(CultureInfo.InvariantCulture, "{0}, 15, {1}, 2, {2}, 15, {3}, 16", column + 1, top, column + 3, top + 4)),
                        new XElement(x + "AutoFill", "False"),
                        new XElement(x + "Row", row),
                        new XElement(x + "Column", column))));
            }
            using (Stream stream = vmlPart.GetStream(FileMode.Create, FileAccess.Write))
            {
                vml.Save(stream);
            }
        }

        private static TC.ThreadedComment ThreadElement(ThreadedCommentImpl comment, string reference, string id, string parentId, Dictionary<string, string> people)
        {
            string author = comment.Author ?? string.Empty;
            if (!people.TryGetValue(author, out string personId))
            {
                personId = NewId();
                people[author] = personId;
            }
            TC.ThreadedComment element = new TC.ThreadedComment
            {
                Ref = reference,
                DT = DateTime.SpecifyKind(comment.CreatedTime, DateTimeKind.Unspecified),
                PersonId = personId,
                Id = id
            };
            if (parentId != null)
            {
                element.ParentId = parentId;
            }
            element.ThreadedCommentText = new TC.ThreadedCommentText(comment.Text ?? string.Empty);
            return element;
        }

        private static void ReadThreads(WorksheetImpl sheet, WorksheetThreadedCommentsPart part, Dictionary<string, string> people)
        {
            Dictionary<string, ThreadedCommentImpl> threads = new Dictionary<string, ThreadedCommentImpl>();
            foreach (TC.ThreadedComment element in part.ThreadedComments?.Elements<TC.ThreadedComment>() ?? Enumerable.Empty<TC.ThreadedComment>())
            {
                if (element.Ref?.Value == null)
                {
                    continue;
                }
                IXLAddress address = sheet.Sheet.Cell(element.Ref.Value).Address;
                string author = element.PersonId?.Value != null && people.TryGetValue(element.PersonId.Value, out string name) ? name : null;
                // The file keeps the wall-clock time without a zone; it is taken as this machine's local time.
                DateTime created = DateTime.SpecifyKind(element.DT?.Value ?? DateTime.MinValue, DateTimeKind.Local);
                string text = element.ThreadedCommentText?.Text;
                string parentId = element.ParentId?.Value;
                if (parentId != null && threads.TryGetValue(parentId, out ThreadedCommentImpl thread))
                {
                    thread.AddReply(text, author, created);
                    continue;
                }
                ThreadedCommentImpl added = sheet.ThreadList.Add(address.RowNumber, address.ColumnNumber, text, author, created);
                added.IsResolved = element.Done?.Value ?? false;
                if (element.Id?.Value != null)
                {
                    threads[element.Id.Value] = added;
                }
                // The note that another reader keeps for the thread is the thread's fallback, not a note of its own.
                IXLCell cell = sheet.Sheet.Cell(address.RowNumber, address.ColumnNumber);
                if (cell.HasComment && (cell.GetComment().Author ?? string.Empty).StartsWith("tc=", StringComparison.Ordinal))
                {
                    cell.GetComment().Delete();
                }
            }
        }

        private static string NewId()
        {
            return "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        }

        // ---------------------------------------------------------------- charts: writing

        /// <summary>Removes the chart anchors and chart parts that the sheet's drawing already has.</summary>
        private static void RemoveCharts(WorksheetPart worksheetPart)
        {
            DrawingsPart drawingsPart = worksheetPart.DrawingsPart;
            if (drawingsPart?.WorksheetDrawing == null)
            {
                return;
            }
            foreach (OpenXmlCompositeElement anchor in Anchors(drawingsPart.WorksheetDrawing).ToList())
            {
                C.ChartReference reference = anchor.Descendants<C.ChartReference>().FirstOrDefault();
                if (reference?.Id?.Value != null)
                {
                    OpenXmlPart part = drawingsPart.GetPartById(reference.Id.Value);
                    anchor.Remove();
                    drawingsPart.DeletePart(part);
                }
            }
        }

        private static void WriteCharts(WorksheetImpl sheet, WorksheetPart worksheetPart, List<ChartShapeImpl> charts)
        {
            DrawingsPart drawingsPart = worksheetPart.DrawingsPart;
            if (drawingsPart == null)
            {
                drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                drawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing();
                AddDrawingReference(worksheetPart.Worksheet, worksheetPart.GetIdOfPart(drawingsPart));
            }
            Xdr.WorksheetDrawing drawing = drawingsPart.WorksheetDrawing ?? (drawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing());
            uint id = drawing.Descendants<Xdr.NonVisualDrawingProperties>().Select(p => p.Id?.Value ?? 0).DefaultIfEmpty(0u).Max();
            foreach (ChartShapeImpl chart in charts)
            {
                ChartPart chartPart = drawingsPart.AddNewPart<ChartPart>();
                chartPart.ChartSpace = ChartSpace(chart);
                drawing.Append(ChartAnchor(sheet, chart, ++id, drawingsPart.GetIdOfPart(chartPart)));
            }
        }

        /// <summary>Adds the drawing element to the worksheet, before the elements that the schema places after it.</summary>
        private static void AddDrawingReference(S.Worksheet worksheet, string relationshipId)
        {
            InsertInOrder(worksheet, new S.Drawing { Id = relationshipId }, e =>
                e is S.LegacyDrawing || e is S.LegacyDrawingHeaderFooter || e is S.DrawingHeaderFooter || e is S.Picture
                || e is S.OleObjects || e is S.Controls || e is S.WebPublishItems || e is S.TableParts || e is S.WorksheetExtensionList);
        }

        /// <summary>Adds an element to the worksheet before its first child that the schema places after it (<paramref name="comesAfter"/>), else at the end.</summary>
        private static void InsertInOrder(S.Worksheet worksheet, OpenXmlElement element, Func<OpenXmlElement, bool> comesAfter)
        {
            OpenXmlElement next = worksheet.ChildElements.FirstOrDefault(comesAfter);
            if (next != null)
            {
                worksheet.InsertBefore(element, next);
            }
            else
            {
                worksheet.Append(element);
            }
        }

        private static Xdr.TwoCellAnchor ChartAnchor(WorksheetImpl sheet, ChartShapeImpl chart, uint id, string relationshipId)
        {
            IXLWorksheet xlSheet = sheet.Sheet;
            double top = Math.Max(0, chart.TopPixels);
            double left = Math.Max(0, chart.LeftPixels);
            Xdr.NonVisualDrawingProperties properties = new Xdr.NonVisualDrawingProperties { Id = id, Name = chart.Name ?? "Chart " + id };
            if (!string.IsNullOrEmpty(chart.AlternativeText))
            {
                properties.Description = chart.AlternativeText;
            }
            if (!chart.IsShapeVisible)
            {
                properties.Hidden = true;
            }
            return new Xdr.TwoCellAnchor(
                Marker(new Xdr.FromMarker(), xlSheet, top, left),
                Marker(new Xdr.ToMarker(), xlSheet, top + Math.Max(1, chart.HeightPixels), left + Math.Max(1, chart.WidthPixels)),
                new Xdr.GraphicFrame(
                    new Xdr.NonVisualGraphicFrameProperties(properties, new Xdr.NonVisualGraphicFrameDrawingProperties()),
                    new Xdr.Transform(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 }),
                    new A.Graphic(new A.GraphicData(new C.ChartReference { Id = relationshipId }) { Uri = ChartUri }))
                { Macro = string.Empty },
                new Xdr.ClientData())
            { EditAs = Xdr.EditAsValues.OneCell };
        }

        private static T Marker<T>(T marker, IXLWorksheet sheet, double top, double left) where T : OpenXmlCompositeElement
        {
            int row = ShapeImpl.CellAt(sheet, top, true, out double rowOffset);
            int column = ShapeImpl.CellAt(sheet, left, false, out double columnOffset);
            marker.Append(
                new Xdr.ColumnId((column - 1).ToString(CultureInfo.InvariantCulture)),
                new Xdr.ColumnOffset(((long)Math.Round(columnOffset * EmuPerPixel)).ToString(CultureInfo.InvariantCulture)),
                new Xdr.RowId((row - 1).ToString(CultureInfo.InvariantCulture)),
                new Xdr.RowOffset(((long)Math.Round(rowOffset * EmuPerPixel)).ToString(CultureInfo.InvariantCulture)));
            return marker;
        }

        private static C.ChartSpace ChartSpace(ChartShapeImpl chart)
        {
            C.ChartSpace space = new C.ChartSpace(new C.Date1904 { Val = false }, new C.RoundedCorners { Val = false });
            space.AddNamespaceDeclaration("c", "http://schemas.openxmlformats.org/drawingml/2006/chart");
            space.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
            space.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            if (!string.IsNullOrEmpty(chart.ChartObject.PreservedPivotSource))
            {
                space.Append(new C.PivotSource(new C.PivotTableName(chart.ChartObject.PreservedPivotSource), new C.FormatId { Val = 0 }));
            }
            C.Chart element = new C.Chart();
            if (chart.ChartTitle != null)
            {
                element.Append(Title(chart.ChartTitle));
            }
            element.Append(new C.AutoTitleDeleted { Val = chart.ChartTitle == null });
            element.Append(PlotArea(chart));
            if (chart.HasLegend)
            {
                element.Append(new C.Legend(new C.LegendPosition { Val = LegendPosition(chart.Legend.Position) }, new C.Overlay { Val = false }));
            }
            element.Append(new C.PlotVisibleOnly { Val = true });
            element.Append(new C.DisplayBlanksAs { Val = C.DisplayBlanksAsValues.Gap });
            space.Append(element);
            return space;
        }

        private static C.Title Title(string text)
        {
            return new C.Title(
                new C.ChartText(new C.RichText(
                    new A.BodyProperties(),
                    new A.ListStyle(),
                    new A.Paragraph(new A.Run(new A.RunProperties { Language = "en-US" }, new A.Text(text))))),
                new C.Overlay { Val = false });
        }

        private static C.PlotArea PlotArea(ChartShapeImpl chart)
        {
            const uint categoryId = 500000001;
            const uint valueId = 500000002;
            ExcelChartType type = chart.ChartType;
            string name = type.ToString();
            bool isBar = name.StartsWith("Bar") || name.StartsWith("Column");
            bool isLine = name.StartsWith("Line");
            bool isArea = name.StartsWith("Area");
            bool isScatter = name.StartsWith("Scatter");
            bool isRadar = type == ExcelChartType.Radar;
            bool isDoughnut = type == ExcelChartType.Doughnut || type == ExcelChartType.Pie_Doughnut;
            bool isPie = type == ExcelChartType.Pie;
            bool stacked = name.Contains("Stacked");
            bool percent = name.Contains("100");
            bool markers = name.Contains("Markers") || isRadar;

            ChartAxisImpl categoryAxis = (ChartAxisImpl)chart.PrimaryCategoryAxis;
            ChartAxisImpl valueAxis = (ChartAxisImpl)chart.PrimaryValueAxis;
            string categories = ChartRanges.Format(categoryAxis.CategoryLabels);
            List<OpenXmlElement> series = new List<OpenXmlElement>();
            for (int i = 0; i < chart.SeriesList.Count; i++)
            {
                series.Add(Series(chart.SeriesList[i], (uint)i, categories, categoryAxis.CategoryLabels, isBar, isLine, isArea, isScatter, isRadar, markers, type));
            }

            OpenXmlCompositeElement group;
            if (isBar)
            {
                group = new C.BarChart(
                    new C.BarDirection { Val = name.StartsWith("Bar") ? C.BarDirectionValues.Bar : C.BarDirectionValues.Column },
                    new C.BarGrouping { Val = percent ? C.BarGroupingValues.PercentStacked : stacked ? C.BarGroupingValues.Stacked : C.BarGroupingValues.Clustered },
                    new C.VaryColors { Val = false });
                group.Append(series);
                group.Append(new C.GapWidth { Val = 150 });
                if (stacked)
                {
                    group.Append(new C.Overlap { Val = 100 });
                }
            }
            else if (isLine)
            {
                group = new C.LineChart(new C.Grouping { Val = Grouping(stacked, percent) }, new C.VaryColors { Val = false });
                group.Append(series);
                group.Append(new C.ShowMarker { Val = true });
            }
            else if (isArea)
            {
                group = new C.AreaChart(new C.Grouping { Val = Grouping(stacked, percent) }, new C.VaryColors { Val = false });
                group.Append(series);
            }
            else if (isScatter)
            {
                group = new C.ScatterChart(new C.ScatterStyle { Val = C.ScatterStyleValues.LineMarker }, new C.VaryColors { Val = false });
                group.Append(series);
            }
            else if (isRadar)
            {
                group = new C.RadarChart(new C.RadarStyle { Val = C.RadarStyleValues.Marker }, new C.VaryColors { Val = false });
                group.Append(series);
            }
            else if (isDoughnut)
            {
                group = new C.DoughnutChart(new C.VaryColors { Val = true });
                group.Append(series);
                group.Append(new C.FirstSliceAngle { Val = 0 }, new C.HoleSize { Val = 50 });
                return new C.PlotArea(new C.Layout(), group);
            }
            else
            {
                // Every chart type not caught above, such as bubble, stock or surface, falls here
                // and is written as a plain pie. Types whose names start with Bar, Column, Line or
                // Area, 3-D ones included, are written flat. XlsIO writes each of these types as
                // its own chart kind.
                group = new C.PieChart(new C.VaryColors { Val = true });
                group.Append(series);
                group.Append(new C.FirstSliceAngle { Val = 0 });
                return new C.PlotArea(new C.Layout(), group);
            }
            group.Append(new C.AxisId { Val = categoryId }, new C.AxisId { Val = valueId });

            bool horizontal = name.StartsWith("Bar");
            C.AxisPositionValues categoryPosition = horizontal ? C.AxisPositionValues.Left : C.AxisPositionValues.Bottom;
            C.AxisPositionValues valuePosition = horizontal ? C.AxisPositionValues.Bottom : C.AxisPositionValues.Left;
            OpenXmlCompositeElement first = isScatter
                ? ValueAxis(categoryAxis, categoryId, valueId, categoryPosition, C.CrossBetweenValues.MidpointCategory)
                : CategoryAxis(categoryAxis, categoryId, valueId, categoryPosition);
            OpenXmlCompositeElement second = ValueAxis(valueAxis, valueId, categoryId, valuePosition, isScatter ? C.CrossBetweenValues.MidpointCategory : C.CrossBetweenValues.Between);
            return new C.PlotArea(new C.Layout(), group, first, second);
        }

        private static C.GroupingValues Grouping(bool stacked, bool percent)
        {
            return percent ? C.GroupingValues.PercentStacked : stacked ? C.GroupingValues.Stacked : C.GroupingValues.Standard;
        }

        private static OpenXmlCompositeElement Series(ChartSerieImpl serie, uint index, string categories, IRange categoryRange, bool isBar, bool isLine, bool isArea, bool isScatter, bool isRadar, bool markers, ExcelChartType type)
        {
            OpenXmlCompositeElement element;
            if (isBar)
            {
                element = new C.BarChartSeries();
            }
            else if (isLine)
            {
                element = new C.LineChartSeries();
            }
            else if (isArea)
            {
                element = new C.AreaChartSeries();
            }
            else if (isScatter)
            {
                element = new C.ScatterChartSeries();
            }
            else if (isRadar)
            {
                element = new C.RadarChartSeries();
            }
            else
            {
                element = new C.PieChartSeries();
            }
            element.Append(new C.Index { Val = index }, new C.Order { Val = index });

            string nameReference = ChartRanges.Format(serie.NameRange);
            if (nameReference != null)
            {
                element.Append(new C.SeriesText(new C.StringReference(new C.Formula(nameReference), StringCache(serie.NameRange))));
            }
            else if (serie.TypedName != null)
            {
                element.Append(new C.SeriesText(new C.NumericValue(serie.TypedName)));
            }

            if (type == ExcelChartType.Scatter_Markers)
            {
                element.Append(new C.ChartShapeProperties(new A.Outline(new A.NoFill())));
            }
            if (isLine || isScatter || isRadar)
            {
                element.Append(Marker((ChartSerieDataFormatImpl)serie.SerieFormat, markers));
            }
            if (isBar)
            {
                element.Append(new C.InvertIfNegative { Val = false });
            }
            C.DataLabels labels = DataLabels((ChartDataLabelsImpl)serie.DataPoints.DefaultDataPoint.DataLabels, type);
            if (labels != null)
            {
                element.Append(labels);
            }

            string values = ChartRanges.Format(serie.Values);
            if (isScatter)
            {
                if (categories != null)
                {
                    element.Append(new C.XValues(DataReference(categories, categoryRange)));
                }
                element.Append(new C.YValues(NumberReference(values, serie.Values)));
                element.Append(new C.Smooth { Val = false });
            }
            else
            {
                if (categories != null)
                {
                    element.Append(new C.CategoryAxisData(DataReference(categories, categoryRange)));
                }
                element.Append(new C.Values(NumberReference(values, serie.Values)));
                if (isLine)
                {
                    element.Append(new C.Smooth { Val = false });
                }
            }
            return element;
        }

        private static C.Marker Marker(ChartSerieDataFormatImpl format, bool markers)
        {
            if (!markers)
            {
                return new C.Marker(new C.Symbol { Val = C.MarkerStyleValues.None });
            }
            C.Marker marker = new C.Marker(
                new C.Symbol { Val = format.HasMarkerStyle ? MarkerStyle(format.MarkerStyle) : C.MarkerStyleValues.Auto },
                new C.Size { Val = (byte)Math.Min(72, Math.Max(2, format.MarkerSize)) });
            bool hasFill = format.MarkerBackgroundColor.Name != "0";
            bool hasBorder = format.MarkerForegroundColor.Name != "0";
            if (hasFill || hasBorder)
            {
                C.ChartShapeProperties properties = new C.ChartShapeProperties();
                if (hasFill)
                {
                    properties.Append(SolidFill(format.MarkerBackgroundColor));
                }
                if (hasBorder)
                {
                    properties.Append(new A.Outline(SolidFill(format.MarkerForegroundColor)));
                }
                marker.Append(properties);
            }
            return marker;
        }

        private static A.SolidFill SolidFill(Syncfusion.Drawing.Color color)
        {
            return new A.SolidFill(new A.RgbColorModelHex { Val = color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2") });
        }

        /// <summary>Writes the data labels, or null when they show nothing and have no position. A position the chart type does not allow is left out.</summary>
        private static C.DataLabels DataLabels(ChartDataLabelsImpl labels, ExcelChartType type)
        {
            if (!labels.IsValue && labels.Position == ExcelDataLabelPosition.Automatic)
            {
                return null;
            }
            C.DataLabels element = new C.DataLabels();
            C.DataLabelPositionValues? position = LabelPosition(labels.Position, type);
            if (position.HasValue)
            {
                element.Append(new C.DataLabelPosition { Val = position.Value });
            }
            // Only the value flag comes from the labels. Legend key, category name, series name,
            // percentage and bubble size are always written off, whereas XlsIO writes each of them
            // from the data labels' settings.
            element.Append(
                new C.ShowLegendKey { Val = false },
                new C.ShowValue { Val = labels.IsValue },
                new C.ShowCategoryName { Val = false },
                new C.ShowSeriesName { Val = false },
                new C.ShowPercent { Val = false },
                new C.ShowBubbleSize { Val = false });
            return element;
        }

        private static C.DataLabelPositionValues? LabelPosition(ExcelDataLabelPosition position, ExcelChartType type)
        {
            string name = type.ToString();
            C.DataLabelPositionValues? value = null;
            switch (position)
            {
                case ExcelDataLabelPosition.Above:
                    value = C.DataLabelPositionValues.Top;
                    break;
                case ExcelDataLabelPosition.Below:
                    value = C.DataLabelPositionValues.Bottom;
                    break;
                case ExcelDataLabelPosition.Center:
                    value = C.DataLabelPositionValues.Center;
                    break;
                case ExcelDataLabelPosition.Inside:
                    value = C.DataLabelPositionValues.InsideEnd;
                    break;
                case ExcelDataLabelPosition.InsideBase:
                    value = C.DataLabelPositionValues.InsideBase;
                    break;
                case ExcelDataLabelPosition.Outside:
                case ExcelDataLabelPosition.OutsideEnd:
                    value = C.DataLabelPositionValues.OutsideEnd;
                    break;
            }
            if (value == null)
            {
                return null;
            }
            // The positions each chart type allows.
            C.DataLabelPositionValues v = value.Value;
            bool allowed;
            if (name.StartsWith("Bar") || name.StartsWith("Column"))
            {
                allowed = v == C.DataLabelPositionValues.Center || v == C.DataLabelPositionValues.InsideEnd || v == C.DataLabelPositionValues.InsideBase
                    || (v == C.DataLabelPositionValues.OutsideEnd && !name.Contains("Stacked"));
            }
            else if (name.StartsWith("Line") || name.StartsWith("Scatter"))
            {
                allowed = v == C.DataLabelPositionValues.Top || v == C.DataLabelPositionValues.Bottom || v == C.DataLabelPositionValues.Center;
            }
            else if (type == ExcelChartType.Pie)
            {
                allowed = v == C.DataLabelPositionValues.Center || v == C.DataLabelPositionValues.InsideEnd || v == C.DataLabelPositionValues.OutsideEnd;
            }
            else
            {
                allowed = false;
            }
            return allowed ? value : null;
        }

        private static OpenXmlElement DataReference(string formula, IRange range)
        {
            bool numbers = CellValues(range).All(v => v.IsBlank || v.IsNumber || v.IsDateTime || v.IsTimeSpan);
            return numbers ? (OpenXmlElement)NumberReference(formula, range) : new C.StringReference(new C.Formula(formula), StringCache(range));
        }

        private static C.NumberReference NumberReference(string formula, IRange range)
        {
            C.NumberReference reference = new C.NumberReference(new C.Formula(formula ?? string.Empty));
            List<XLCellValue> values = CellValues(range);
            C.NumberingCache cache = new C.NumberingCache(new C.FormatCode("General"), new C.PointCount { Val = (uint)values.Count });
            for (int i = 0; i < values.Count; i++)
            {
                double? number = values[i].IsNumber ? values[i].GetNumber()
                    : values[i].IsDateTime ? values[i].GetDateTime().ToOADate()
                    : values[i].IsTimeSpan ? values[i].GetTimeSpan().TotalDays
                    : (double?)null;
                if (number.HasValue)
                {
                    cache.Append(new C.NumericPoint(new C.NumericValue(number.Value.ToString("R", CultureInfo.InvariantCulture))) { Index = (uint)i });
                }
            }
            reference.Append(cache);
            return reference;
        }

        private static C.StringCache StringCache(IRange range)
        {
            List<XLCellValue> values = CellValues(range);
            C.StringCache cache = new C.StringCache(new C.PointCount { Val = (uint)values.Count });
            for (int i = 0; i < values.Count; i++)
            {
                if (!values[i].IsBlank)
                {
                    cache.Append(new C.StringPoint(new C.NumericValue(values[i].ToString(CultureInfo.InvariantCulture))) { Index = (uint)i });
                }
            }
            return cache;
        }

        /// <summary>Gets the stored values of the range's cells, area by area, row by row.</summary>
        private static List<XLCellValue> CellValues(IRange range)
        {
            List<XLCellValue> values = new List<XLCellValue>();
            RangeImpl impl = range as RangeImpl;
            if (impl != null)
            {
                foreach (IXLRange area in impl.Areas)
                {
                    foreach (IXLCell cell in area.Cells(false))
                    {
                        values.Add(cell.CachedValue);
                    }
                }
            }
            return values;
        }

        private static C.CategoryAxis CategoryAxis(ChartAxisImpl axis, uint id, uint crossId, C.AxisPositionValues position)
        {
            C.CategoryAxis element = new C.CategoryAxis();
            AxisStart(element, axis, id, crossId, position);
            element.Append(
                new C.Crosses { Val = C.CrossesValues.AutoZero },
                new C.AutoLabeled { Val = true },
                new C.LabelAlignment { Val = C.LabelAlignmentValues.Center },
                new C.LabelOffset { Val = 100 },
                new C.NoMultiLevelLabels { Val = false });
            return element;
        }

        private static C.ValueAxis ValueAxis(ChartAxisImpl axis, uint id, uint crossId, C.AxisPositionValues position, C.CrossBetweenValues between)
        {
            C.ValueAxis element = new C.ValueAxis();
            AxisStart(element, axis, id, crossId, position);
            element.Append(new C.Crosses { Val = C.CrossesValues.AutoZero }, new C.CrossBetween { Val = between });
            return element;
        }

        /// <summary>Writes the elements that both axis kinds start with, up to the crossing axis.</summary>
        private static void AxisStart(OpenXmlCompositeElement element, ChartAxisImpl axis, uint id, uint crossId, C.AxisPositionValues position)
        {
            element.Append(
                new C.AxisId { Val = id },
                new C.Scaling(new C.Orientation { Val = C.OrientationValues.MinMax }),
                new C.Delete { Val = !axis.Visible },
                new C.AxisPosition { Val = position });
            if (axis.HasMajorGridLines)
            {
                element.Append(new C.MajorGridlines());
            }
            if (axis.HasMinorGridLines)
            {
                element.Append(new C.MinorGridlines());
            }
            if (axis.Title != null)
            {
                element.Append(Title(axis.Title));
            }
            element.Append(
                new C.NumberingFormat { FormatCode = string.IsNullOrEmpty(axis.NumberFormat) ? "General" : axis.NumberFormat, SourceLinked = axis.IsSourceLinked },
                new C.MajorTickMark { Val = axis.MajorTickMark == ExcelTickMark.TickMark_None ? C.TickMarkValues.None : C.TickMarkValues.Outside },
                new C.MinorTickMark { Val = C.TickMarkValues.None },
                new C.TickLabelPosition { Val = axis.TickLabelPosition == ExcelTickLabelPosition.TickLabelPosition_None ? C.TickLabelPositionValues.None : C.TickLabelPositionValues.NextTo },
                new C.CrossingAxis { Val = crossId });
        }

        /// <summary>
        /// Only Top, Left and Right keep their places. Any other legend position, Corner and
        /// NotDocked included, is written as Bottom. XlsIO writes each of its legend positions,
        /// such as the top-right corner for Corner.
        /// </summary>
        private static C.LegendPositionValues LegendPosition(ExcelLegendPosition position)
        {
            switch (position)
            {
                case ExcelLegendPosition.Top:
                    return C.LegendPositionValues.Top;
                case ExcelLegendPosition.Left:
                    return C.LegendPositionValues.Left;
                case ExcelLegendPosition.Right:
                    return C.LegendPositionValues.Right;
                default:
                    return C.LegendPositionValues.Bottom;
            }
        }

        /// <summary>
        /// Only Diamond, PlusSign and Triangle keep their shape. Every other marker type, such as
        /// Square, Star or X, is written as a circle, whereas XlsIO writes each marker type it has.
        /// </summary>
        private static C.MarkerStyleValues MarkerStyle(ExcelChartMarkerType style)
        {
            switch (style)
            {
                case ExcelChartMarkerType.Diamond:
                    return C.MarkerStyleValues.Diamond;
                case ExcelChartMarkerType.PlusSign:
                    return C.MarkerStyleValues.Plus;
                case ExcelChartMarkerType.Triangle:
                    return C.MarkerStyleValues.Triangle;
                default:
                    return C.MarkerStyleValues.Circle;
            }
        }

        // ---------------------------------------------------------------- drawings: reading

        private static IEnumerable<OpenXmlCompositeElement> Anchors(Xdr.WorksheetDrawing drawing)
        {
            foreach (OpenXmlElement child in drawing.ChildElements)
            {
                if (child is Xdr.TwoCellAnchor || child is Xdr.OneCellAnchor || child is Xdr.AbsoluteAnchor)
                {
                    yield return (OpenXmlCompositeElement)child;
                }
            }
        }

        /// <summary>Reads the charts, the hidden state of pictures and the shapes filled with a picture.</summary>
        private static void ReadDrawing(WorksheetImpl sheet, DrawingsPart drawingsPart)
        {
            if (drawingsPart.WorksheetDrawing == null)
            {
                return;
            }
            foreach (OpenXmlCompositeElement anchor in Anchors(drawingsPart.WorksheetDrawing))
            {
                C.ChartReference reference = anchor.Descendants<C.ChartReference>().FirstOrDefault();
                if (reference?.Id?.Value != null && drawingsPart.GetPartById(reference.Id.Value) is ChartPart chartPart && chartPart.ChartSpace != null)
                {
                    Xdr.NonVisualDrawingProperties properties = anchor.Descendants<Xdr.NonVisualDrawingProperties>().FirstOrDefault();
                    ChartShapeImpl chart = (ChartShapeImpl)sheet.Charts.Add();
                    ReadChart(sheet, chart, chartPart.ChartSpace);
                    ReadShape(sheet, chart, anchor, properties);
                    continue;
                }
                Xdr.Picture picture = anchor.GetFirstChild<Xdr.Picture>();
                if (picture != null)
                {
                    Xdr.NonVisualDrawingProperties properties = picture.Descendants<Xdr.NonVisualDrawingProperties>().FirstOrDefault();
                    if (properties?.Hidden?.Value == true)
                    {
                        PictureShapeImpl shape = sheet.ShapeList.OfType<PictureShapeImpl>().FirstOrDefault(p => p.XLPicture.Name == properties.Name?.Value);
                        if (shape != null)
                        {
                            shape.IsShapeVisible = false;
                        }
                    }
                    continue;
                }
                Xdr.Shape autoShape = anchor.GetFirstChild<Xdr.Shape>();
                A.Blip blip = autoShape?.ShapeProperties?.GetFirstChild<A.BlipFill>()?.Blip;
                if (blip?.Embed?.Value != null && drawingsPart.GetPartById(blip.Embed.Value) is ImagePart imagePart)
                {
                    using (Stream data = imagePart.GetStream())
                    {
                        ShapeImpl shape = new ShapeImpl(sheet, ExcelShapeType.Picture);
                        shape.Fill = new FillImpl(Syncfusion.Drawing.Image.FromStream(data));
                        ReadShape(sheet, shape, anchor, autoShape.Descendants<Xdr.NonVisualDrawingProperties>().FirstOrDefault());
                        sheet.ShapeList.Add(shape);
                    }
                }
            }
        }

        /// <summary>Reads a shape's name, alternative text, hidden state, position and size from its anchor.</summary>
        private static void ReadShape(WorksheetImpl sheet, ShapeImpl shape, OpenXmlCompositeElement anchor, Xdr.NonVisualDrawingProperties properties)
        {
            if (properties != null)
            {
                if (properties.Name?.Value != null)
                {
                    shape.Name = properties.Name.Value;
                }
                shape.AlternativeText = properties.Description?.Value;
                shape.IsShapeVisible = properties.Hidden?.Value != true;
            }
            IXLWorksheet xlSheet = sheet.Sheet;
            Xdr.FromMarker from = anchor.GetFirstChild<Xdr.FromMarker>();
            Xdr.ToMarker to = anchor.GetFirstChild<Xdr.ToMarker>();
            Xdr.Extent extent = anchor.GetFirstChild<Xdr.Extent>();
            Xdr.Position position = anchor.GetFirstChild<Xdr.Position>();
            if (from != null)
            {
                shape.TopPixels = MarkerPixels(xlSheet, from.RowId?.Text, from.RowOffset?.Text, true);
                shape.LeftPixels = MarkerPixels(xlSheet, from.ColumnId?.Text, from.ColumnOffset?.Text, false);
                int.TryParse(from.RowId?.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int row);
                int.TryParse(from.ColumnId?.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int column);
                shape.KeepAnchor(row + 1, column + 1);
            }
            else if (position != null)
            {
                shape.TopPixels = (position.Y?.Value ?? 0) / (double)EmuPerPixel;
                shape.LeftPixels = (position.X?.Value ?? 0) / (double)EmuPerPixel;
            }
            if (to != null)
            {
                shape.HeightPixels = Math.Max(0, MarkerPixels(xlSheet, to.RowId?.Text, to.RowOffset?.Text, true) - shape.TopPixels);
                shape.WidthPixels = Math.Max(0, MarkerPixels(xlSheet, to.ColumnId?.Text, to.ColumnOffset?.Text, false) - shape.LeftPixels);
            }
            else if (extent != null)
            {
                shape.HeightPixels = (extent.Cy?.Value ?? 0) / (double)EmuPerPixel;
                shape.WidthPixels = (extent.Cx?.Value ?? 0) / (double)EmuPerPixel;
            }
        }

        private static double MarkerPixels(IXLWorksheet sheet, string index, string offset, bool isRow)
        {
            int cell = int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
            long emu = long.TryParse(offset, NumberStyles.Integer, CultureInfo.InvariantCulture, out long o) ? o : 0;
            return ShapeImpl.Offset(sheet, cell + 1, isRow) + emu / (double)EmuPerPixel;
        }

        // ---------------------------------------------------------------- charts: reading

        private static void ReadChart(WorksheetImpl sheet, ChartShapeImpl chart, C.ChartSpace space)
        {
            chart.ChartObject.PreservedPivotSource = space.GetFirstChild<C.PivotSource>()?.PivotTableName?.Text;
            C.Chart element = space.GetFirstChild<C.Chart>();
            if (element == null)
            {
                return;
            }
            chart.ChartTitle = TitleText(element.Title);
            C.Legend legend = element.Legend;
            chart.HasLegend = legend != null;
            if (legend?.LegendPosition?.Val != null)
            {
                chart.Legend.Position = ReadLegendPosition(legend.LegendPosition.Val.Value);
            }
            C.PlotArea plotArea = element.PlotArea;
            if (plotArea == null)
            {
                return;
            }
            OpenXmlCompositeElement group = plotArea.ChildElements.OfType<OpenXmlCompositeElement>().FirstOrDefault(e => !(e is C.Layout) && e.LocalName.EndsWith("Chart", StringComparison.Ordinal));
            if (group == null)
            {
                return;
            }
            List<OpenXmlCompositeElement> series = group.ChildElements.OfType<OpenXmlCompositeElement>().Where(e => e.LocalName == "ser").ToList();
            chart.ChartType = ReadChartType(group, series);

            ChartAxisImpl categoryAxis = (ChartAxisImpl)chart.PrimaryCategoryAxis;
            ChartAxisImpl valueAxis = (ChartAxisImpl)chart.PrimaryValueAxis;
            List<OpenXmlCompositeElement> axes = plotArea.ChildElements.OfType<OpenXmlCompositeElement>()
                .Where(e => e is C.CategoryAxis || e is C.DateAxis || e is C.ValueAxis || e is C.SeriesAxis).ToList();
            List<uint> groupAxes = group.Elements<C.AxisId>().Select(a => a.Val?.Value ?? 0).ToList();
            OpenXmlCompositeElement first = groupAxes.Count > 0 ? axes.FirstOrDefault(a => a.GetFirstChild<C.AxisId>()?.Val?.Value == groupAxes[0]) : null;
            OpenXmlCompositeElement second = groupAxes.Count > 1 ? axes.FirstOrDefault(a => a.GetFirstChild<C.AxisId>()?.Val?.Value == groupAxes[1]) : null;
            if (first != null)
            {
                ReadAxis(categoryAxis, first);
            }
            if (second != null)
            {
                ReadAxis(valueAxis, second);
            }

            bool seriesInRows = false;
            for (int i = 0; i < series.Count; i++)
            {
                OpenXmlCompositeElement ser = series[i];
                ChartSerieImpl serie = (ChartSerieImpl)chart.Series.Add();
                C.SeriesText text = ser.GetFirstChild<C.SeriesText>();
                string nameFormula = text?.StringReference?.Formula?.Text;
                if (nameFormula != null)
                {
                    serie.NameRange = ChartRanges.Parse(sheet, nameFormula);
                }
                if (serie.NameRange == null && text != null)
                {
                    serie.Name = text.NumericValue?.Text ?? text.StringReference?.StringCache?.Descendants<C.NumericValue>().FirstOrDefault()?.Text;
                }
                OpenXmlElement values = ser.GetFirstChild<C.Values>() ?? (OpenXmlElement)ser.GetFirstChild<C.YValues>();
                string valuesFormula = values?.Descendants<C.Formula>().FirstOrDefault()?.Text;
                if (valuesFormula != null)
                {
                    serie.Values = ChartRanges.Parse(sheet, valuesFormula);
                }
                RangeImpl valueRange = serie.Values as RangeImpl;
                if (i == 0 && valueRange != null && valueRange.Areas.Count == 1)
                {
                    IXLRangeAddress address = valueRange.Areas[0].RangeAddress;
                    seriesInRows = address.FirstAddress.RowNumber == address.LastAddress.RowNumber && address.FirstAddress.ColumnNumber != address.LastAddress.ColumnNumber;
                }
                if (i == 0)
                {
                    OpenXmlElement categories = ser.GetFirstChild<C.CategoryAxisData>() ?? (OpenXmlElement)ser.GetFirstChild<C.XValues>();
                    string categoryFormula = categories?.Descendants<C.Formula>().FirstOrDefault()?.Text;
                    if (categoryFormula != null)
                    {
                        categoryAxis.CategoryLabels = ChartRanges.Parse(sheet, categoryFormula);
                    }
                }
                C.DataLabels labels = ser.GetFirstChild<C.DataLabels>() ?? group.GetFirstChild<C.DataLabels>();
                if (labels != null)
                {
                    ReadLabels((ChartDataLabelsImpl)serie.DataPoints.DefaultDataPoint.DataLabels, labels);
                }
                C.Marker marker = ser.GetFirstChild<C.Marker>();
                if (marker != null)
                {
                    ReadMarker((ChartSerieDataFormatImpl)serie.SerieFormat, marker);
                }
            }
            chart.IsSeriesInRows = seriesInRows;
            chart.FindDataRange();
        }

        private static ExcelChartType ReadChartType(OpenXmlCompositeElement group, List<OpenXmlCompositeElement> series)
        {
            string grouping = group.GetFirstChild<C.BarGrouping>()?.Val?.ToString() ?? group.GetFirstChild<C.Grouping>()?.Val?.ToString() ?? string.Empty;
            bool stacked = grouping == "stacked";
            bool percent = grouping == "percentStacked";
            bool noMarkers = series.Count > 0 && series.All(s => s.GetFirstChild<C.Marker>()?.Symbol?.Val?.Value == C.MarkerStyleValues.None);
            switch (group)
            {
                // 3-D groups are read as the flat type of the same grouping, so a Bar3DChart gives
                // Column_Clustered rather than Column_Clustered_3D. XlsIO keeps the 3-D chart
                // types it reads.
                case C.BarChart _:
                case C.Bar3DChart _:
                    bool bar = (group.GetFirstChild<C.BarDirection>()?.Val?.Value ?? C.BarDirectionValues.Column) == C.BarDirectionValues.Bar;
                    if (bar)
                    {
                        return percent ? ExcelChartType.Bar_Stacked_100 : stacked ? ExcelChartType.Bar_Stacked : ExcelChartType.Bar_Clustered;
                    }
                    return percent ? ExcelChartType.Column_Stacked_100 : stacked ? ExcelChartType.Column_Stacked : ExcelChartType.Column_Clustered;
                case C.LineChart _:
                case C.Line3DChart _:
                    bool markers = !noMarkers && group.GetFirstChild<C.ShowMarker>()?.Val?.Value != false;
                    if (percent)
                    {
                        return markers ? ExcelChartType.Line_Markers_Stacked_100 : ExcelChartType.Line_Stacked_100;
                    }
                    if (stacked)
                    {
                        return markers ? ExcelChartType.Line_Markers_Stacked : ExcelChartType.Line_Stacked;
                    }
                    return markers ? ExcelChartType.Line_Markers : ExcelChartType.Line;
                case C.AreaChart _:
                case C.Area3DChart _:
                    return percent ? ExcelChartType.Area_Stacked_100 : stacked ? ExcelChartType.Area_Stacked : ExcelChartType.Area;
                case C.PieChart _:
                case C.Pie3DChart _:
                case C.OfPieChart _:
                    return ExcelChartType.Pie;
                case C.DoughnutChart _:
                    // src's open path reads a doughnut from a file under this name.
                    return ExcelChartType.Pie_Doughnut;
                case C.RadarChart _:
                    return ExcelChartType.Radar;
                case C.ScatterChart _:
                    return noMarkers ? ExcelChartType.Scatter_Line : ExcelChartType.Scatter_Markers;
                // Any group not named above, such as a bubble, stock or surface chart, is read as
                // Column_Clustered in this stub. XlsIO reads these as their own chart types.
                default:
                    return ExcelChartType.Column_Clustered;
            }
        }

        private static void ReadAxis(ChartAxisImpl axis, OpenXmlCompositeElement element)
        {
            axis.Visible = element.GetFirstChild<C.Delete>()?.Val?.Value != true;
            axis.HasMajorGridLines = element.GetFirstChild<C.MajorGridlines>() != null;
            axis.HasMinorGridLines = element.GetFirstChild<C.MinorGridlines>() != null;
            axis.Title = TitleText(element.GetFirstChild<C.Title>());
            C.TickMarkValues? tick = element.GetFirstChild<C.MajorTickMark>()?.Val?.Value;
            axis.MajorTickMark = tick == C.TickMarkValues.None ? ExcelTickMark.TickMark_None : ExcelTickMark.TickMark_Outside;
            C.TickLabelPositionValues? label = element.GetFirstChild<C.TickLabelPosition>()?.Val?.Value;
            axis.TickLabelPosition = label == C.TickLabelPositionValues.None ? ExcelTickLabelPosition.TickLabelPosition_None : ExcelTickLabelPosition.TickLabelPosition_NextToAxis;
            C.NumberingFormat format = element.GetFirstChild<C.NumberingFormat>();
            if (format != null)
            {
                axis.NumberFormat = format.FormatCode?.Value ?? "General";
                axis.IsSourceLinked = format.SourceLinked?.Value ?? false;
            }
        }

        private static void ReadLabels(ChartDataLabelsImpl labels, C.DataLabels element)
        {
            labels.IsValue = element.GetFirstChild<C.ShowValue>()?.Val?.Value == true;
            C.DataLabelPositionValues? position = element.GetFirstChild<C.DataLabelPosition>()?.Val?.Value;
            if (position == C.DataLabelPositionValues.Top)
            {
                labels.Position = ExcelDataLabelPosition.Above;
            }
            else if (position == C.DataLabelPositionValues.Bottom)
            {
                labels.Position = ExcelDataLabelPosition.Below;
            }
            else if (position == C.DataLabelPositionValues.Center)
            {
                labels.Position = ExcelDataLabelPosition.Center;
            }
            else if (position == C.DataLabelPositionValues.InsideEnd)
            {
                labels.Position = ExcelDataLabelPosition.Inside;
            }
            else if (position == C.DataLabelPositionValues.InsideBase)
            {
                labels.Position = ExcelDataLabelPosition.InsideBase;
            }
            else if (position == C.DataLabelPositionValues.OutsideEnd)
            {
                labels.Position = ExcelDataLabelPosition.OutsideEnd;
            }
            else
            {
                labels.Position = ExcelDataLabelPosition.Automatic;
            }
        }

        /// <summary>
        /// A symbol other than circle, diamond, plus or triangle, such as square, star or x, leaves
        /// MarkerStyle unchanged in this stub. XlsIO reads each of these into its own marker type.
        /// </summary>
        private static void ReadMarker(ChartSerieDataFormatImpl format, C.Marker marker)
        {
            C.MarkerStyleValues? symbol = marker.Symbol?.Val?.Value;
            if (symbol == C.MarkerStyleValues.Circle)
            {
                format.MarkerStyle = ExcelChartMarkerType.Circle;
            }
            else if (symbol == C.MarkerStyleValues.Diamond)
            {
                format.MarkerStyle = ExcelChartMarkerType.Diamond;
            }
            else if (symbol == C.MarkerStyleValues.Plus)
            {
                format.MarkerStyle = ExcelChartMarkerType.PlusSign;
            }
            else if (symbol == C.MarkerStyleValues.Triangle)
            {
                format.MarkerStyle = ExcelChartMarkerType.Triangle;
            }
            if (marker.Size?.Val != null)
            {
                format.MarkerSize = marker.Size.Val.Value;
            }
            C.ChartShapeProperties properties = marker.GetFirstChild<C.ChartShapeProperties>();
            string fill = properties?.GetFirstChild<A.SolidFill>()?.RgbColorModelHex?.Val?.Value;
            if (fill != null)
            {
                format.MarkerBackgroundColor = Syncfusion.Drawing.ColorTranslator.FromHtml("#" + fill);
            }
            string border = properties?.GetFirstChild<A.Outline>()?.GetFirstChild<A.SolidFill>()?.RgbColorModelHex?.Val?.Value;
            if (border != null)
            {
                format.MarkerForegroundColor = Syncfusion.Drawing.ColorTranslator.FromHtml("#" + border);
            }
        }

        private static ExcelLegendPosition ReadLegendPosition(C.LegendPositionValues position)
        {
            if (position == C.LegendPositionValues.Top)
            {
                return ExcelLegendPosition.Top;
            }
            if (position == C.LegendPositionValues.Left)
            {
                return ExcelLegendPosition.Left;
            }
            if (position == C.LegendPositionValues.Right || position == C.LegendPositionValues.TopRight)
            {
                return ExcelLegendPosition.Right;
            }
            return ExcelLegendPosition.Bottom;
        }

        /// <summary>Gets the text of a title's rich text or referenced cell cache; null when there is no title or it has no text.</summary>
        private static string TitleText(C.Title title)
        {
            C.ChartText text = title?.ChartText;
            if (text == null)
            {
                return null;
            }
            if (text.RichText != null)
            {
                List<string> paragraphs = text.RichText.Elements<A.Paragraph>().Select(p => string.Concat(p.Descendants<A.Text>().Select(t => t.Text))).ToList();
                return string.Join("\n", paragraphs);
            }
            return text.StringReference?.StringCache?.Descendants<C.NumericValue>().FirstOrDefault()?.Text;
        }
    }
}
