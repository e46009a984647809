/*
 * Loads and saves one measurement record as XML: program and error metadata, the client's personal
 * data, body measurements in Antro, and optional sagittal and coronal edge polylines. The
 * overrides of the base document class split the work: ParseCultureInfo picks the number
 * formatting, ParseInnerXml dispatches on the stored Version to one of four layout readers, and
 * SaveInnerXml rewrites the whole tree in the newest layout. The version 3 reader reuses the
 * version 2 reader and then adds edges and two specific error flags. Client and Antro are mutable
 * objects handed out to callers through their properties.
 */
using System;
using System.IO;
using System.Xml.Linq;

using telmeren.IO;
using telmeren.Math.Numerics;
using telmeren.Ikelo.Core;

namespace telmeren.Ikelo.Data
{
    /// <summary>
    /// Opmeten
    /// </summary>
    [Version(AutoUpdate = false, Version = 3)]
    public class DataFile : telmeren.IO.XmlDocument
    {
        #region Fields
        /// <summary>
        /// Backs Checked. Only the version 2 and 3 readers load it from the Checked element, and
        /// every save writes it.
        /// </summary>
        private bool checkFlag = false;
        /// <summary>
        /// These two values are set by the parameterless constructor from the running application,
        /// or by a parse method from the Measurement element. The file and stream constructors
        /// leave them null until a parse runs.
        /// </summary>
        private string programName;
        private string programVersion;
        private string labviewVersion;
        private bool special;
        /// <summary>
        /// General error flag. The ErrorWeight and ErrorPosture setters can raise it but never
        /// lower it.
        /// </summary>
        private bool error;
        /// <summary>
        /// Starts as an empty string rather than null, so a new record writes an empty Remark
        /// element and readers that find no Remark element keep it empty.
        /// </summary>
        private string remark = "";
        /// <summary>
        /// Only the version 3 reader loads these two flags; the older layouts leave them false.
        /// </summary>
        private bool errorWeight = false;
        private bool errorPosture = false;

        /// <summary>
        /// Client and Antro are created up front so the parse methods can fill them in place; their
        /// property setters can swap them for other instances.
        /// </summary>
        private Client client = new Client();
        private Antro antro = new Antro();

        /// <summary>
        /// Edges stay null unless a version 3 file holds readable Edges or a caller assigns them.
        /// Saving writes the Edges element only when both are set.
        /// </summary>
        private EdgePolyLine sagittalEdge;
        private EdgePolyLine coronalEdge;

        #endregion

        #region Properties

        public bool Checked
        {
            get { return checkFlag; }
            set { checkFlag = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Stamps a new record with the running application's product name and version and with the
        /// current labviewVersion, so that a later save records what produced it.
        /// </summary>
        public DataFile()
        {
            programName = System.Windows.Forms.Application.ProductName;
            programVersion = System.Windows.Forms.Application.ProductVersion;
            labviewVersion = telmeren.Ikelo.Core.LabviewProcessing.Version.ToString();
        }
        /// <summary>
        /// Unlike the parameterless constructor, these do not stamp program or labviewVersion
        /// fields; those come only from what a parse method reads.
        /// </summary>
        public DataFile(string fileName) : base(fileName) { }
        public DataFile(Stream stream) : base(stream) { }

        #endregion

        #region XmlDocument Functions

        /// <summary>
        /// Chooses the culture in three tiers. An explicit CultureInfo root attribute wins. Without
        /// it, files older than version 3 get nl-BE with '.' as decimal and ',' as group separator,
        /// and newer files get a copy of the invariant culture. Separator attributes on the root
        /// then override whichever culture was chosen; for example, NumberDecimalSeparator=","
        /// turns the invariant '.' into ','.
        /// </summary>
        protected override void ParseCultureInfo(XDocument xDoc)
        {
            if (xDoc.Root.Attribute("CultureInfo") != null)
                CultureInfo = new System.Globalization.CultureInfo(xDoc.Root.Attribute("CultureInfo").Value); 
            else if (Version < 3)
            {
                // A culture created by name is writable, which is why the two separator
                // assignments below can change it.
                CultureInfo = new System.Globalization.CultureInfo("nl-BE");
                CultureInfo.NumberFormat.NumberDecimalSeparator = ".";
                CultureInfo.NumberFormat.NumberGroupSeparator = ",";
            }
            else
                CultureInfo = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();

            // The invariant culture is cloned above because the shared instance is read-only, and
            // separator assignments such as these would throw on it.
            if (xDoc.Root.Attribute("NumberDecimalSeparator") != null)
                CultureInfo.NumberFormat.NumberDecimalSeparator = xDoc.Root.Attribute("NumberDecimalSeparator").Value;
            if (xDoc.Root.Attribute("NumberGroupSeparator") != null)
                CultureInfo.NumberFormat.NumberGroupSeparator = xDoc.Root.Attribute("NumberGroupSeparator").Value;
        }

        /// <summary>
        /// Any version other than 0, 1 or 2, including values above 3, is read with the version 3
        /// layout.
        /// </summary>
        protected override void ParseInnerXml(XDocument xDoc)
        {
            switch (Version)
            {
                case 0:
                    Parse_Version_0(xDoc);
                    break;
                case 1:
                    Parse_Version_1(xDoc);
                    break;
                case 2:
                    Parse_Version_2(xDoc);
                    break;
                default:
                    Parse_Version_3(xDoc);
                    break;
            }
            // Resets the client's state flags after filling it, so a freshly loaded client is not
            // treated as new or as carrying unsaved edits.
            client.IsNew = false;
            client.IsDirty = false;
        }
        /// <summary>
        /// Reads the oldest layout, which has no Checked, Special, Email, Telephone or client
        /// Remarks and stores gender as free text. A missing required element throws
        /// NullReferenceException on .Value; only Error and Remark may be absent.
        /// </summary>
        protected virtual void Parse_Version_0(XDocument xDoc)
        {
            XElement element;

            programName = xDoc.Element("Data").Element("Measurement").Element("ProgramName").Value;
            programVersion = xDoc.Element("Data").Element("Measurement").Element("ProgramVersion").Value;
            labviewVersion = xDoc.Element("Data").Element("Measurement").Element("LabviewVersion").Value;
            element = xDoc.Element("Data").Element("Measurement").Element("Error");
            if (element != null) error = Boolean.Parse(element.Value);
            element = xDoc.Element("Data").Element("Measurement").Element("Remark");
            if (element != null) remark = element.Value;

            XElement header = xDoc.Element("Data").Element("Client");
            client.FirstName = header.Element("FirstName").Value;
            client.LastName = header.Element("LastName").Value;
            client.DateBirth = DateTime.Parse(header.Element("DateBirth").Value);
            // Matches words and letters after ToUpper; for example, "man" becomes "MAN" and maps
            // to male. Here "1" means male and "0" female, the reverse of the enum numbers that
            // later layouts store (genderMALE is 0, genderFEMALE is 1). Any unrecognised text,
            // including an empty string, falls back to male.
            switch (header.Element("Gender").Value.ToUpper())
            {
                case "HOMME":
                case "MAN":
                case "MALE":
                case "1":
                case "H":
                case "M":
                    client.Gender.Value = Gender.Values.genderMALE;
                    break;
                case "VROUW":
                case "FRAU":
                case "FEMALE":
                case "0":
                case "F":
                case "V":
                    client.Gender.Value = Gender.Values.genderFEMALE;
                    break;
                default:
                    client.Gender.Value = Gender.Values.genderMALE;
                    break;
            }
            client.Street = header.Element("Street").Value;
            client.Number = header.Element("Number").Value;
            client.PostCode = header.Element("PostCode").Value;
            client.City = header.Element("City").Value;
            client.Country = header.Element("Country").Value;

            XElement body = xDoc.Element("Data").Element("Antro");
            // Every Antro element is required; a missing one throws, and text that does not parse
            // throws FormatException.
            antro.Weight = Double.Parse(body.Element("Weight").Value);
            antro.Length = Double.Parse(body.Element("Length").Value);
            antro.ShoulderHeight = Double.Parse(body.Element("ShoulderHeight").Value);
            antro.ShoulderWidth = Double.Parse(body.Element("ShoulderWidth").Value);
            antro.SternumHeight = Double.Parse(body.Element("SternumHeight").Value);
            antro.SternumWidth = Double.Parse(body.Element("SternumWidth").Value);
            antro.WaistHeight= Double.Parse(body.Element("WaistHeight").Value);
            antro.WaistWidth = Double.Parse(body.Element("WaistWidth").Value);
            antro.HipHeight = Double.Parse(body.Element("HipHeight").Value);
            antro.HipWidth = Double.Parse(body.Element("HipWidth").Value);
            antro.ButtocksHeight = Double.Parse(body.Element("ButtocksHeight").Value);
            antro.ButtocksWidth = Double.Parse(body.Element("ButtocksWidth").Value);
            antro.Kyphosis = Double.Parse(body.Element("Kyphosis").Value);
            antro.Lordosis = Double.Parse(body.Element("Lordosis").Value);
        }
        /// <summary>
        /// Adds optional Email, Telephone and Remarks to the version 0 layout. It reads Gender with
        /// Enum.Parse, which accepts either a member name such as genderFEMALE or its number, so
        /// the "1" that SaveInnerXml writes reads back as female.
        /// </summary>
        protected virtual void Parse_Version_1(XDocument xDoc)
        {
            XElement element;

            programName = xDoc.Element("Data").Element("Measurement").Element("ProgramName").Value;
            programVersion = xDoc.Element("Data").Element("Measurement").Element("ProgramVersion").Value;
            labviewVersion = xDoc.Element("Data").Element("Measurement").Element("LabviewVersion").Value;
            element = xDoc.Element("Data").Element("Measurement").Element("Error");
            if (element != null) error = Boolean.Parse(element.Value);
            element = xDoc.Element("Data").Element("Measurement").Element("Remark");
            if (element != null) remark = element.Value;

            XElement header = xDoc.Element("Data").Element("Client");
            client.FirstName = header.Element("FirstName").Value;
            client.LastName = header.Element("LastName").Value;
            client.DateBirth = DateTime.Parse(header.Element("DateBirth").Value);
            client.Gender.Value = (Gender.Values)Enum.Parse(typeof(Gender.Values), header.Element("Gender").Value);
            client.Street = header.Element("Street").Value;
            client.Number = header.Element("Number").Value;
            client.PostCode = header.Element("PostCode").Value;
            client.City = header.Element("City").Value;
            client.Country = header.Element("Country").Value;

            XElement e;

            e = header.Element("Email");
            if (e != null)
                client.Email = e.Value;
            e = header.Element("Telephone");
            if (e != null)
                client.Telephone = e.Value;
            e = header.Element("Remarks");
            if (e != null)
                client.Remarks = e.Value.Replace("\\r\\n", "\r\n");

            XElement body = xDoc.Element("Data").Element("Antro");
            antro.Weight = Double.Parse(body.Element("Weight").Value);
            antro.Length = Double.Parse(body.Element("Length").Value);
            antro.ShoulderHeight = Double.Parse(body.Element("ShoulderHeight").Value);
            antro.ShoulderWidth = Double.Parse(body.Element("ShoulderWidth").Value);
            antro.SternumHeight = Double.Parse(body.Element("SternumHeight").Value);
            antro.SternumWidth = Double.Parse(body.Element("SternumWidth").Value);
            antro.WaistHeight = Double.Parse(body.Element("WaistHeight").Value);
            antro.WaistWidth = Double.Parse(body.Element("WaistWidth").Value);
            antro.HipHeight = Double.Parse(body.Element("HipHeight").Value);
            antro.HipWidth = Double.Parse(body.Element("HipWidth").Value);
            antro.ButtocksHeight = Double.Parse(body.Element("ButtocksHeight").Value);
            antro.ButtocksWidth = Double.Parse(body.Element("ButtocksWidth").Value);
            antro.Kyphosis = Double.Parse(body.Element("Kyphosis").Value);
            antro.Lordosis = Double.Parse(body.Element("Lordosis").Value);
        }
        /// <summary>
        /// Same as version 1 plus the optional Checked and Special flags. A missing flag keeps its
        /// current field value, which is false on a new instance.
        /// </summary>
        protected virtual void Parse_Version_2(XDocument xDoc)
        {
            XElement element;

            programName = xDoc.Element("Data").Element("Measurement").Element("ProgramName").Value;
            programVersion = xDoc.Element("Data").Element("Measurement").Element("ProgramVersion").Value;
            labviewVersion = xDoc.Element("Data").Element("Measurement").Element("LabviewVersion").Value;
            element = xDoc.Element("Data").Element("Measurement").Element("Error");
            if (element != null) error = Boolean.Parse(element.Value);
            element = xDoc.Element("Data").Element("Measurement").Element("Checked");
            if (element != null)
                checkFlag = Boolean.Parse(element.Value);
            element = xDoc.Element("Data").Element("Measurement").Element("Special");
            if (element != null)
                special = Boolean.Parse(element.Value);

            element = xDoc.Element("Data").Element("Measurement").Element("Remark");
            if (element != null) remark = element.Value;

            XElement header = xDoc.Element("Data").Element("Client");
            client.FirstName = header.Element("FirstName").Value;
            client.LastName = header.Element("LastName").Value;
            client.DateBirth = DateTime.Parse(header.Element("DateBirth").Value);
            client.Gender.Value = (Gender.Values)Enum.Parse(typeof(Gender.Values), header.Element("Gender").Value);
            client.Street = header.Element("Street").Value;
            client.Number = header.Element("Number").Value;
            client.PostCode = header.Element("PostCode").Value;
            client.City = header.Element("City").Value;
            client.Country = header.Element("Country").Value;

            XElement e;
            e = header.Element("Email");
            if (e != null) client.Email = e.Value;
            e = header.Element("Telephone");
            if (e != null) client.Telephone = e.Value;
            e = header.Element("Remarks");
            if (e != null) client.Remarks = e.Value.Replace("\\r\\n", "\r\n");

            XElement body = xDoc.Element("Data").Element("Antro");
            antro.Weight = Double.Parse(body.Element("Weight").Value);
            antro.Length = Double.Parse(body.Element("Length").Value);
            antro.ShoulderHeight = Double.Parse(body.Element("ShoulderHeight").Value);
            antro.ShoulderWidth = Double.Parse(body.Element("ShoulderWidth").Value);
            antro.SternumHeight = Double.Parse(body.Element("SternumHeight").Value);
            antro.SternumWidth = Double.Parse(body.Element("SternumWidth").Value);
            antro.WaistHeight = Double.Parse(body.Element("WaistHeight").Value);
            antro.WaistWidth = Double.Parse(body.Element("WaistWidth").Value);
            antro.HipHeight = Double.Parse(body.Element("HipHeight").Value);
            antro.HipWidth = Double.Parse(body.Element("HipWidth").Value);
            antro.ButtocksHeight = Double.Parse(body.Element("ButtocksHeight").Value);
            antro.ButtocksWidth = Double.Parse(body.Element("ButtocksWidth").Value);
            antro.Kyphosis = Double.Parse(body.Element("Kyphosis").Value);
            antro.Lordosis = Double.Parse(body.Element("Lordosis").Value);
        }
        /// <summary>
        /// Runs the whole version 2 reader first, so every required element of that layout must
        /// also be present here.
        /// </summary>
        protected virtual void Parse_Version_3(XDocument xDoc)
        {
            Parse_Version_2(xDoc); //inherited from version 2

            // Edge data is optional and may be malformed. Any failure in this block, such as a
            // missing min or max attribute or an unparsable number, logs a warning and drops both
            // edges, so the rest of the file still loads. If Sagittal succeeds and Coronal fails,
            // Sagittal is cleared too.
            try
            {
                if (xDoc.Element("Data").Element("Edges") != null)
                {
                    if (xDoc.Element("Data").Element("Edges").Element("Sagittal") != null)
                    {
                        // The element text is a semicolon-separated list of numbers; for example,
                        // "1.5;2;3" gives {1.5, 2, 3}. The min and max attributes are passed to
                        // the EdgePolyLine constructor with it.
                        double[] edges = Array.ConvertAll<string, double>(xDoc.Element("Data").Element("Edges").Element("Sagittal").Value.Split(';'), double.Parse);
                        SagittalEdge = new EdgePolyLine(edges, Double.Parse(xDoc.Element("Data").Element("Edges").Element("Sagittal").Attribute("min").Value), Double.Parse(xDoc.Element("Data").Element("Edges").Element("Sagittal").Attribute("max").Value));
                    }
                    if (xDoc.Element("Data").Element("Edges").Element("Coronal") != null)
                    {
                        double[] edges = Array.ConvertAll<string, double>(xDoc.Element("Data").Element("Edges").Element("Coronal").Value.Split(';'), double.Parse);
                        CoronalEdge = new EdgePolyLine(edges, Double.Parse(xDoc.Element("Data").Element("Edges").Element("Coronal").Attribute("min").Value), Double.Parse(xDoc.Element("Data").Element("Edges").Element("Coronal").Attribute("max").Value));
                    }
                }
            }
            catch (Exception ex)
            {
                nLogger.Warn(ex, "Edges could not be processed !");
                SagittalEdge = null;
                CoronalEdge = null;
            }

            // Assigned to the fields directly rather than through the properties, so loading
            // neither raises Error nor sets IsDirty. An absent element resets the flag to false.
            if (xDoc.Element("Data").Element("Measurement").Element("ErrorWeight") != null)
            {
                errorWeight = Boolean.Parse(xDoc.Element("Data").Element("Measurement").Element("ErrorWeight").Value);
            }
            else errorWeight = false;
            if (xDoc.Element("Data").Element("Measurement").Element("ErrorPosture") != null)
            {
                errorPosture = Boolean.Parse(xDoc.Element("Data").Element("Measurement").Element("ErrorPosture").Value);
            }
            else errorPosture = false;
        }

        /// <summary>
        /// Clears every node and rebuilds a single Data root with Measurement, Client, Antro and,
        /// when present, Edges. It always writes the newest layout, whatever version the file was
        /// read with.
        /// </summary>
        protected override void SaveInnerXml(XDocument xDoc)
        {
            xDoc.RemoveNodes();
            xDoc.Add(new XElement("Data"));

            // Date comes from the base class's DateCreated; it is written here, but none of the
            // readers above load it back.
            xDoc.Root.Add(new XElement("Measurement",
                                       new XElement("ProgramName", ProgramName),
                                       new XElement("ProgramVersion", ProgramVersion.ToString()),
                                       new XElement("LabviewVersion", LabviewVersion.ToString()),
                                       new XElement("Date", DateCreated.ToString()),
                                       new XElement("Error", Error.ToString()),
                                       new XElement("ErrorWeight", ErrorWeight.ToString()),
                                       new XElement("ErrorPosture", ErrorPosture.ToString()),
                                       new XElement("Checked", Checked.ToString()),
                                       new XElement("Special", Special.ToString()),
                                       new XElement("Remark", Remark.ToString())
                                      )
                          );

            // Gender is written as its enum number, so genderFEMALE becomes "1", which the version
            // 1 and later readers parse back. Remarks line breaks are written as the literal
            // characters \r\n, which the readers turn back into real line breaks.
            xDoc.Root.Add(new XElement("Client",
                                       new XElement("FirstName", Client.FirstName),
                                       new XElement("LastName", Client.LastName),
                                       new XElement("DateBirth", Client.DateBirth.ToShortDateString()),
                                       new XElement("Gender", ((int)Client.Gender.Value).ToString()),
                                       new XElement("Street", Client.Street),
                                       new XElement("Number", Client.Number),
                                       new XElement("PostCode", Client.PostCode),
                                       new XElement("City", Client.City),
                                       new XElement("Email", Client.Email),
                                       new XElement("Telephone", Client.Telephone),
                                       new XElement("Remarks", Client.Remarks.Replace("\r\n", "\\r\\n")),
                                       new XElement("Country", Client.Country)
                                      )
                          );

            // The element order here differs from the readers' order; this does not matter because
            // the readers look elements up by name.
            xDoc.Root.Add(new XElement("Antro",
                                       new XElement("SternumHeight", Antro.SternumHeight.ToString()),
                                       new XElement("SternumWidth", Antro.SternumWidth.ToString()),
                                       new XElement("ShoulderHeight", Antro.ShoulderHeight.ToString()),
                                       new XElement("ShoulderWidth", Antro.ShoulderWidth.ToString()),
                                       new XElement("HipHeight", Antro.HipHeight.ToString()),
                                       new XElement("HipWidth", Antro.HipWidth.ToString()),
                                       new XElement("WaistHeight", Antro.WaistHeight.ToString()),
                                       new XElement("WaistWidth", Antro.WaistWidth.ToString()),
                                       new XElement("ButtocksHeight", Antro.ButtocksHeight.ToString()),
                                       new XElement("ButtocksWidth", Antro.ButtocksWidth.ToString()),
                                       new XElement("Lordosis", Antro.Lordosis.ToString()),
                                       new XElement("Kyphosis", Antro.Kyphosis.ToString()),
                                       new XElement("Weight", Antro.Weight.ToString()),
                                       new XElement("Length", Antro.Length.ToString())
                                      )
                          );

            // Edges are written only as a pair: if either edge is null, neither is saved.
            if (CoronalEdge != null && SagittalEdge != null)
            {
                xDoc.Root.Add(new XElement("Edges",
                    new XElement("Sagittal",
                        new XAttribute("max", SagittalEdge.Range.Max.ToString()),
                        new XAttribute("min", SagittalEdge.Range.Min.ToString()),
                        SagittalEdge.PolyLine.ToString()),
                    new XElement("Coronal",
                        new XAttribute("max", CoronalEdge.Range.Max.ToString()),
                        new XAttribute("min", CoronalEdge.Range.Min.ToString()),
                        CoronalEdge.PolyLine.ToString())
                    ));
            }
        }

        /// <summary>
        /// Adds nothing, because SaveInnerXml clears and rebuilds the entire document on every
        /// save.
        /// </summary>
        protected override void CreateNewXml(XDocument xDoc)
        {

        }
        #endregion

        public string ProgramName
        {
            get
            {
                return programName;
            }
        }
        public string ProgramVersion
        {
            get
            {
                return programVersion;
            }
        }
        /// <summary>
        /// Unlike ProgramName and ProgramVersion, this value can be overwritten by callers.
        /// </summary>
        public string LabviewVersion
        {
            get
            {
                return labviewVersion;
            }
            set
            {
                labviewVersion = value;
            }
        }
        /// <summary>
        /// The Special and Error setters store the value without setting IsDirty, unlike Remark and
        /// the two specific error flags.
        /// </summary>
        public bool Special
        {
            get
            {
                return special;
            }
            set
            {
                special = value;
            }
        }
        public bool Error
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
            }
        }
        /// <summary>
        /// Marks the document dirty only on an actual change; assigning the same text leaves
        /// IsDirty untouched.
        /// </summary>
        public string Remark
        {
            get
            {
                return remark;
            }
            set
            {
                if (remark != value)
                {
                    remark = value;
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Setting this flag to true also raises Error, and a later false leaves Error true. For
        /// example, setting true and then false ends with ErrorWeight false but Error still true.
        /// IsDirty is set only when the value changes.
        /// </summary>
        public bool ErrorWeight
        {
            get
            {
                return errorWeight;
            }
            set
            {
                if (errorWeight != value)
                {
                    errorWeight = value;
                    if (errorWeight) error = true;
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Follows the same rule as ErrorWeight: raising the flag forces Error to true, and only a
        /// real change marks the document dirty.
        /// </summary>
        public bool ErrorPosture
        {
            get
            {
                return errorPosture;
            }
            set
            {
                if (errorPosture != value)
                {
                    errorPosture = value;
                    if (errorPosture) error = true;
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Replacing the client here does not set IsDirty, and the new instance keeps whatever
        /// IsNew and IsDirty state it already had.
        /// </summary>
        public Client Client
        {
            get
            {
                return client;
            }
            set
            {
                client = value;
            }
        }
        public Antro Antro
        {
            get
            {
                return antro;
            }
            set
            {
                antro = value;
            }
        }
        /// <summary>
        /// Either edge can be assigned alone, but SaveInnerXml writes edges only when both are
        /// non-null.
        /// </summary>
        public EdgePolyLine SagittalEdge
        {
            get { return sagittalEdge; }
            set { sagittalEdge = value; }
        }
        public EdgePolyLine CoronalEdge
        {
            get { return coronalEdge; }
            set { coronalEdge = value; }
        }
    }
}
