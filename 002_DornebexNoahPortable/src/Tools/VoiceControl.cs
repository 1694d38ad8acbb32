/*
 * Captures microphone audio with NAudio, feeds the bytes to a System.Speech recognizer and turns
 * recognized phrases into events that move focus, select a field or set a value. Configure has to
 * run first. It picks the installed recognizer for a culture, builds an SRGS grammar from an XML
 * template plus rules generated from the data definitions, and loads it. Start then opens the
 * WaveIn device, writes each captured buffer into a SpeechStreamer that the engine reads as its
 * audio input, and starts continuous recognition; Stop and Dispose take this down again. Grammars
 * added or removed later go through a cancel, recognizer-update and restart cycle coordinated by
 * the restartRecognize flag.
 */
namespace Dornebex.Noah.Portable.Tools
{
    using NAudio.Wave;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using File = System.IO.File;
    using System.Linq;
    using System.Speech.AudioFormat;
    using System.Speech.Recognition;
    using System.Text;
    using System.Xml;
    using Dornebex.Noah.Lib.Tools;
    using Dornebex.Noah.Portable.NoahWebService;

    /// <summary>
    /// Class VoiceControl
    /// </summary>
    /// <seealso cref="Dornebex.Noah.Lib.Tools.BaseModel" />
    /// <seealso cref="System.IDisposable" />
    public class VoiceControl : BaseModel, IDisposable
    {
        /// <summary>
        /// Delegate VoiceControlEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <returns><c>true</c> if sucess, <c>false</c> otherwise.</returns>
        public delegate bool VoiceControlEventHandler(VoiceControl sender);
        /// <summary>
        /// Delegate VoiceControlSetCommandEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="idDataDefinition">The id data definition.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        public delegate bool VoiceControlSetCommandEventHandler(VoiceControl sender, Guid idDataDefinition, string value);
        /// <summary>
        /// Delegate VoiceControlGrammarMatchEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="recognition">The recognition.</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        public delegate bool VoiceControlGrammarMatchEventHandler(VoiceControl sender, RecognizedPhrase recognition);
        /// <summary>
        /// Delegate VoiceControlMoveFocusEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="rowOffset">The row offset.</param>
        /// <param name="columnOffset">The column offset.</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        public delegate bool VoiceControlMoveFocusEventHandler(VoiceControl sender, int rowOffset, int columnOffset);
        /// <summary>
        /// Delegate VoiceControlSelectDataDefinitionEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="idDataDefinition">The id data definition.</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        public delegate bool VoiceControlSelectDataDefinitionEventHandler(VoiceControl sender, Guid idDataDefinition);
        /// <summary>
        /// Delegate VoiceControlSetValueEventHandler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        public delegate bool VoiceControlSetValueEventHandler(VoiceControl sender, string value);

        /// <summary>
        /// Occurs when a data definition enumeration value is set by voice.
        /// </summary>
        public event VoiceControlSetCommandEventHandler OnSetCommand;
        /// <summary>
        /// Occurs when a phrase matches the grammar.
        /// </summary>
        public event VoiceControlGrammarMatchEventHandler OnGrammarMatch;
        /// <summary>
        /// Occurs when the focus is moved by voice.
        /// </summary>
        public event VoiceControlMoveFocusEventHandler OnMoveFocus;
        /// <summary>
        /// Occurs when a data definition is selected by voice.
        /// </summary>
        public event VoiceControlSelectDataDefinitionEventHandler OnSelectDataDefinition;
        /// <summary>
        /// Occurs when a value is set by voice.
        /// </summary>
        public event VoiceControlSetValueEventHandler OnSetValue;

        /// <summary>
        /// The confidence level
        /// </summary>
        public static readonly float CONFIDENCE_LEVEL = 0.6f;
        /// <summary>
        /// The input quality format preference
        /// </summary>
        private static readonly List<SupportedWaveFormat> inputQualityFormatPreference = new List<SupportedWaveFormat>() { SupportedWaveFormat.WAVE_FORMAT_4M16, SupportedWaveFormat.WAVE_FORMAT_48M16, SupportedWaveFormat.WAVE_FORMAT_2M16 };


        /// <summary>
        /// The current
        /// </summary>
        private static VoiceControl current;
        /// <summary>
        /// Gets or sets the VoiceControl instance currently recognizing.
        /// </summary>
        /// <value>The VoiceControl instance currently recognizing.</value>
        public static VoiceControl Current
        {
            get { return VoiceControl.current; }
            // Start assigns the starting instance and every Stop assigns null, even when another
            // instance was current, so the value reflects whichever instance last started, until
            // any instance stops.
            set { if (!object.ReferenceEquals(VoiceControl.current, value)) { VoiceControl.current = value; } }
        }


        /// <summary>
        /// Gets or sets the speech language.
        /// </summary>
        /// <value>The speech language.</value>
        public string SpeechLanguage { get; set; }
        /// <summary>
        /// The speech streamer
        /// </summary>
        private SpeechStreamer speechStreamer;
        /// <summary>
        /// The wave format
        /// </summary>
        private WaveFormat waveFormat;
        /// <summary>
        /// The wave in device
        /// </summary>
        private WaveIn waveIn;
        /// <summary>
        /// Whether it is recording
        /// </summary>
        private bool isRecording = false;
        /// <summary>
        /// The is paused
        /// </summary>
        private bool isPaused;
        /// <summary>
        /// Gets or sets the value indicating whether this instance is paused.
        /// </summary>
        /// <value><c>true</c> if this instance is paused, <c>false</c> otherwise.</value>
        public bool IsPaused
        {
            get { return this.isPaused; }
            // The comparison goes through the property and the notification is raised only on a
            // real change, so saying "pause" twice notifies once.
            set { if (!this.IsPaused.Equals(value)) { this.isPaused = value; this.RaisePropertyChanged("IsPaused"); } }
        }

        /// <summary>
        /// The speech recognition engine
        /// </summary>
        private SpeechRecognitionEngine speechRecognitionEngine;
        /// <summary>
        /// The restart recognize
        /// </summary>
        bool restartRecognize = false;

        /// <summary>
        /// Configures the specified speech language.
        /// </summary>
        /// <param name="speechLanguage">The speech language.</param>
        /// <param name="dataDefinitions">The data definitions.</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        public bool Configure(string speechLanguage, IEnumerable<DataDefinition> dataDefinitions)
        {
            //Get installed recognizer
            this.SpeechLanguage = speechLanguage;
            // Takes the first installed recognizer whose culture name matches speechLanguage
            // exactly, for example "en-US". When none matches, no engine is created and Configure
            // returns false.
            RecognizerInfo[] installedRecognizers = SpeechRecognitionEngine.InstalledRecognizers().ToArray();
            RecognizerInfo recogniser = installedRecognizers
                .Where(x => x.Culture.Name == speechLanguage)
                .FirstOrDefault();
            if (recogniser != null)
            {
                //Create the speech recognition engine
                this.speechRecognitionEngine = new SpeechRecognitionEngine(recogniser.Id);
                // These subscriptions route final results and deferred grammar changes back to
                // this instance; Dispose removes the first two.
                this.speechRecognitionEngine.RecognizerUpdateReached += SpeechRecognitionEngine_RecognizerUpdateReached;
                this.speechRecognitionEngine.SpeechRecognized += SpeechRecognitionEngine_SpeechRecognized;
                this.speechRecognitionEngine.SpeechHypothesized += SpeechRecognitionEngine_SpeechHypothesized;

                //Load the speech recognition grammar
                string xmlTemplateFilePath = $"SpeechRecognition_Characterization.{this.SpeechLanguage}.xml";
                // The template is looked up in three places in order: the working directory, then
                // ..\..\Resources, then .\Resources. For "en-US" the bare name is
                // SpeechRecognition_Characterization.en-US.xml.
                if (!File.Exists(xmlTemplateFilePath))
                {
                    xmlTemplateFilePath = $@"..\..\Resources\{xmlTemplateFilePath}";
                }
                if (!File.Exists(xmlTemplateFilePath))
                {
                    // Path.GetFileName strips the ..\..\Resources prefix added above, so the third
                    // attempt uses the bare file name again.
                    xmlTemplateFilePath = @".\Resources\" + Path.GetFileName(xmlTemplateFilePath);
                }
                // When no location has the template, the engine exists but has no grammar, and
                // Configure returns false.
                if (File.Exists(xmlTemplateFilePath))
                {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(xmlTemplateFilePath);
                    // The root element's namespace is bound to the prefix x for the XPath queries
                    // below; every element created afterwards also uses ns so that it lands in the
                    // same namespace.
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xml.NameTable);
                    nsmgr.AddNamespace("x", xml.DocumentElement.NamespaceURI);
                    string ns = xml.DocumentElement.NamespaceURI;


                    XmlNode node;
                    XmlAttribute attribute;
                    //Creating the data definition rule
                    foreach (DataDefinition dataDefinition in dataDefinitions)
                    {
                        // Each data definition gets a rule named DataDefinition_<ID>, where <ID>
                        // is its Guid as 32 uppercase hex digits without dashes (format N). The
                        // same form is used in references, tags and placeholders throughout.
                        node = xml.CreateElement("rule", ns);
                        attribute = xml.CreateAttribute("id");
                        attribute.Value = $"DataDefinition_{dataDefinition.Id.ToString("N").ToUpper()}";
                        node.Attributes.Append(attribute);
                        xml.DocumentElement.AppendChild(node);

                        XmlNode nodeDataDefinitionItems = xml.CreateElement("one-of", ns);
                        node.AppendChild(nodeDataDefinitionItems);

                        XmlNode nodeDataDefinitionItem;

                        // The full name is the strongest alternative, with weight 10.
                        nodeDataDefinitionItem = xml.CreateElement("item", ns);
                        attribute = xml.CreateAttribute("weight");
                        attribute.Value = "10";
                        nodeDataDefinitionItem.Attributes.Append(attribute);
                        nodeDataDefinitionItem.InnerText = $" {dataDefinition.Name} ";
                        nodeDataDefinitionItems.AppendChild(nodeDataDefinitionItem);

                        // Adds every run of consecutive words shorter than the full name. Trace
                        // for "Body Mass Index" (3 tokens): i=2 gives "Body Mass" and "Mass Index"
                        // with weight 2; i=1 gives "Body", "Mass" and "Index" with weight 1. Runs
                        // of five words or more are capped at weight 5. A one-word name adds
                        // nothing, because i starts at 0.
                        string[] dashTokens = dataDefinition.Name.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                        for (int i = dashTokens.Length - 1; i >= 1; i--)
                        {
                            if (dashTokens.Length > i)
                            {
                                // For a run length i there are Length - i + 1 start positions, so
                                // c runs up to and including Length - i.
                                for (int c = 0; c <= dashTokens.Length - i; c++)
                                {
                                    nodeDataDefinitionItem = xml.CreateElement("item", ns);
                                    attribute = xml.CreateAttribute("weight");
                                    attribute.Value = Math.Min(5, i).ToString();
                                    nodeDataDefinitionItem.Attributes.Append(attribute);
                                    nodeDataDefinitionItem.InnerText = $" {string.Join(" ", dashTokens, c, i)} ";
                                    nodeDataDefinitionItems.AppendChild(nodeDataDefinitionItem);
                                }
                            }
                        }


                        // The tag makes a match on any alternative output the definition's
                        // N-format id instead of the spoken words. ProcessSpeechRecognitionResult
                        // turns such an idDataDefinition string back into a Guid.
                        XmlNode nodeTag = xml.CreateElement("tag", ns);
                        nodeTag.InnerText = $"out=\"{dataDefinition.Id.ToString("N").ToUpper()}\";";
                        node.AppendChild(nodeTag);
                    }

                    //Creating the data definition names rule
                    node = xml.CreateElement("rule", ns);
                    attribute = xml.CreateAttribute("id");
                    attribute.Value = "DataDefinitionNames";
                    node.Attributes.Append(attribute);
                    xml.DocumentElement.AppendChild(node);

                    XmlNode nodeDataDefinitionListItems = xml.CreateElement("one-of", ns);
                    node.AppendChild(nodeDataDefinitionListItems);

                    // dataDefinitions is enumerated several times in this method, so it has to
                    // yield the same sequence each time for the generated rules and their
                    // references to line up.
                    foreach (DataDefinition dataDefinition in dataDefinitions)
                    {
                        XmlNode nodeDataDefinitionNameItem = xml.CreateElement("item", ns);
                        XmlNode nodeRuleRef = xml.CreateElement("ruleref", ns);
                        attribute = xml.CreateAttribute("uri");
                        // The uri must match the id written for the rule above exactly, including
                        // the uppercase N format.
                        attribute.Value = $"#DataDefinition_{dataDefinition.Id.ToString("N").ToUpper()}";
                        nodeRuleRef.Attributes.Append(attribute);
                        nodeDataDefinitionNameItem.AppendChild(nodeRuleRef);
                        nodeDataDefinitionListItems.AppendChild(nodeDataDefinitionNameItem);
                    }


                    //Creating the eumeration value rule
                    foreach (DataDefinition dataDefinition in dataDefinitions)
                    {
                        // Only Enum definitions get a DataEnum_<ID> rule; other types fall through
                        // the switch and add nothing.
                        switch (dataDefinition.Type)
                        {
                            case DataType.Enum:
                                node = xml.CreateElement("rule", ns);
                                attribute = xml.CreateAttribute("id");
                                attribute.Value = $"DataEnum_{dataDefinition.Id.ToString("N").ToUpper()}";
                                node.Attributes.Append(attribute);
                                xml.DocumentElement.AppendChild(node);

                                nodeDataDefinitionListItems = xml.CreateElement("one-of", ns);
                                node.AppendChild(nodeDataDefinitionListItems);

                                // Each item is an enum value's name, and its tag outputs the
                                // value's Value as text; a value named "High" with Value 2 yields
                                // "2". If that text reaches ProcessSpeechRecognitionResult as
                                // enumValue, it has to parse as int.
                                foreach (DataEnumValue enumValue in dataDefinition.EnumValues)
                                {
                                    XmlNode nodeDataDefinitionEnumItem = xml.CreateElement("item", ns);
                                    nodeDataDefinitionEnumItem.InnerText = enumValue.Name;
                                    nodeDataDefinitionListItems.AppendChild(nodeDataDefinitionEnumItem);

                                    XmlNode nodeTag = xml.CreateElement("tag", ns);
                                    nodeTag.InnerText = $"out=\"{enumValue.Value.ToString()}\";";
                                    nodeDataDefinitionEnumItem.AppendChild(nodeTag);
                                }
                                break;
                        }
                    }

                    //Creating the eumeration value names rule
                    node = xml.CreateElement("rule", ns);
                    attribute = xml.CreateAttribute("id");
                    attribute.Value = $"DataEnumValueNames";
                    node.Attributes.Append(attribute);
                    xml.DocumentElement.AppendChild(node);

                    nodeDataDefinitionListItems = xml.CreateElement("one-of", ns);
                    node.AppendChild(nodeDataDefinitionListItems);

                    // Names of all enum values across every definition are lowercased,
                    // deduplicated and sorted. "High" in two fields and "high" in a third give a
                    // single item, and its output is the lowercase name itself, not a number.
                    List<string> enumNames = new List<string>();
                    foreach (DataDefinition dataDefinition in dataDefinitions)
                    {
                        switch (dataDefinition.Type)
                        {
                            case DataType.Enum:
                                foreach (DataEnumValue enumValue in dataDefinition.EnumValues)
                                {
                                    enumNames.Add(enumValue.Name.ToLower());
                                }
                                break;
                        }
                    }
                    foreach (string name in enumNames.Distinct().OrderBy(x => x))
                    {
                        XmlNode nodeDataDefinitionEnumItemName = xml.CreateElement("item", ns);
                        nodeDataDefinitionEnumItemName.InnerText = $" {name} ";
                        nodeDataDefinitionListItems.AppendChild(nodeDataDefinitionEnumItemName);

                        XmlNode nodeTag = xml.CreateElement("tag", ns);
                        nodeTag.InnerText = $"out=\"{name}\";";
                        nodeDataDefinitionEnumItemName.AppendChild(nodeTag);
                    }

                    // GetElementsByTagName matches elements whose qualified name is "rule". The
                    // template's SET_DATADEFINITION_AND_ENUM_VALUE rule holds pattern items that
                    // are expanded once for each Enum definition; without that rule, this step is
                    // skipped.
                    XmlElement emptyCommandRule = xml.GetElementsByTagName("rule")
                        .OfType<XmlElement>()
                        .Where(element => element.HasAttribute("id") && element.GetAttribute("id") == "SET_DATADEFINITION_AND_ENUM_VALUE")
                        .FirstOrDefault();
                    if (emptyCommandRule != null)
                    {
                        nodeDataDefinitionListItems = emptyCommandRule.SelectSingleNode("x:one-of", nsmgr);
                        if (nodeDataDefinitionListItems != null)
                        {
                            List<XmlNode> newNodes = new List<XmlNode>();
                            foreach (DataDefinition dataDefinition in dataDefinitions)
                            {
                                switch (dataDefinition.Type)
                                {
                                    case DataType.Enum:
                                        // Every pattern item is cloned once per Enum definition,
                                        // ordered by definition first and then by pattern. Two
                                        // pattern items and three enum fields give six items.
                                        foreach (XmlNode emptyNodeItem in nodeDataDefinitionListItems.SelectNodes("x:item", nsmgr).Cast<XmlNode>())
                                        {
                                            XmlNode newNode = this.CreateNodeGrammarSetEnumValue(xml, emptyNodeItem, dataDefinition);
                                            newNodes.Add(newNode);
                                        }
                                        break;
                                }
                            }
                            // Without enum fields no clone replaces the pattern items, whose
                            // placeholders no grammar may keep: the one-of is left empty.
                            nodeDataDefinitionListItems.RemoveAll();
                            // The clones were collected into newNodes before the originals were
                            // removed, so the pattern items stayed available for cloning for every
                            // definition.
                            foreach (XmlNode newNode in newNodes)
                            {
                                nodeDataDefinitionListItems.AppendChild(newNode);
                            }
                        }
                    }

                    // A rule with nothing to say (no enum field, no field) would be an empty one-of,
                    // which SRGS does not allow: it takes an item that is never heard.
                    foreach (XmlNode emptyOneOf in xml.SelectNodes("//x:one-of[not(x:item)]", nsmgr).Cast<XmlNode>().ToList())
                    {
                        // ToList copied the matches beforehand, so rewriting InnerXml does not
                        // disturb the node list being enumerated.
                        emptyOneOf.InnerXml = "<item><ruleref special=\"VOID\"/></item>";
                    }


                    //Load the grammar
                    MemoryStream ms = new MemoryStream();
                    // The document is serialized as UTF-8 into memory. The stream is then rewound,
                    // because Save leaves the position at the end and Grammar would read nothing
                    // from there.
                    xml.Save(new StreamWriter(ms, Encoding.UTF8));
                    ms.Seek(0, SeekOrigin.Begin);
                    Grammar grammar = new Grammar(ms);
                    // The grammar is loaded directly here; ConfigureForMessageBox and
                    // UnloadGrammar instead defer their changes through RequestRecognizerUpdate.
                    this.speechRecognitionEngine.LoadGrammar(grammar);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the SpeechHypothesized event of the SpeechRecognitionEngine control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SpeechHypothesizedEventArgs"/> instance containing the event data.</param>
        private void SpeechRecognitionEngine_SpeechHypothesized(object sender, SpeechHypothesizedEventArgs e)
        {

        }



        /// <summary>
        /// Handles the RecognizerUpdateReached event of the SpeechRecognitionEngine control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RecognizerUpdateReachedEventArgs"/> instance containing the event data.</param>
        private void SpeechRecognitionEngine_RecognizerUpdateReached(object sender, RecognizerUpdateReachedEventArgs e)
        {
            // The user token is the (action, grammar) tuple queued by ConfigureForMessageBox or
            // UnloadGrammar. Any other token skips the grammar change, and action strings other
            // than "Load" and "Unload" do nothing.
            Tuple<string, Grammar> grammarAction = e.UserToken as Tuple<string, Grammar>;
            if (grammarAction != null)
            {
                switch (grammarAction.Item1)
                {
                    case "Load":
                        this.speechRecognitionEngine.LoadGrammar(grammarAction.Item2);
                        break;
                    case "Unload":
                        this.speechRecognitionEngine.UnloadGrammar(grammarAction.Item2);
                        break;
                }

            }
            // The queued actions set restartRecognize just before cancelling recognition, so
            // recognition resumes in Multiple mode only after the grammar change has been applied.
            // Clearing the flag first limits each request to one restart.
            if (this.restartRecognize)
            {
                this.restartRecognize = false;
                this.speechRecognitionEngine.RecognizeAsync(RecognizeMode.Multiple);
            }
        }

        /// <summary>
        /// Configures for message box.
        /// </summary>
        public void ConfigureForMessageBox()
        {
            if (this.speechRecognitionEngine != null)
            {
                // The grammar is recognized by its Name "MessageBox", so repeated calls queue
                // another load only while an earlier one has not yet taken effect. Without an
                // engine, nothing happens.
                bool loadMessageBoxGrammar = !this.speechRecognitionEngine.Grammars.Any(x => x.Name?.Equals("MessageBox") ?? false);
                if (loadMessageBoxGrammar)
                {
                    // Uses the same three-place lookup as Configure, this time for the MessageBox
                    // template; if none is found, nothing is queued.
                    string xmlTemplateFilePath = $"SpeechRecognition_MessageBox.{this.SpeechLanguage}.xml";
                    if (!File.Exists(xmlTemplateFilePath))
                    {
                        xmlTemplateFilePath = $@"..\..\Resources\{xmlTemplateFilePath}";
                    }
                    if (!File.Exists(xmlTemplateFilePath))
                    {
                        xmlTemplateFilePath = @".\Resources\" + Path.GetFileName(xmlTemplateFilePath);
                    }
                    if (File.Exists(xmlTemplateFilePath))
                    {
                        Grammar g = new Grammar(xmlTemplateFilePath);
                        g.Name = "MessageBox";
                        // Priority 10 is above the default of 0, so this grammar wins when a
                        // phrase matches both it and the characterization grammar equally well.
                        g.Priority = 10;
                        // The cancel and the update request are handed to Global.ThreadPool as a
                        // queued action. The grammar itself is loaded later in
                        // SpeechRecognitionEngine_RecognizerUpdateReached, which also restarts
                        // recognition.
                        Global.ThreadPool.Enqueue(new Action(() =>
                        {
                            this.restartRecognize = true;
                            this.speechRecognitionEngine.RecognizeAsyncCancel();
                            this.speechRecognitionEngine.RequestRecognizerUpdate(new Tuple<string, Grammar>("Load", g));

                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Unloads the grammar.
        /// </summary>
        /// <param name="name">The name.</param>
        public void UnloadGrammar(string name)
        {
            if (this.speechRecognitionEngine != null)
            {
                // Picks the first grammar whose Name matches; grammars without a name are skipped.
                // With no match, nothing is queued and recognition keeps running.
                Grammar g = this.speechRecognitionEngine.Grammars.FirstOrDefault(x => x.Name?.Equals(name) ?? false);
                if (g != null)
                {
                    Global.ThreadPool.Enqueue(new Action(() =>
                    {
                        this.restartRecognize = true;
                        this.speechRecognitionEngine.RecognizeAsyncCancel();
                        this.speechRecognitionEngine.RequestRecognizerUpdate(new Tuple<string, Grammar>("Unload", g));

                    }));
                }
            }
        }

        /// <summary>
        /// Creates the node grammar set enum value.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <param name="source">The source.</param>
        /// <param name="dataDefinition">The data definition.</param>
        /// <returns>The node.</returns>
        private XmlNode CreateNodeGrammarSetEnumValue(XmlDocument xml, XmlNode source, DataDefinition dataDefinition)
        {
            // Template placeholders are written as ${KEY}. For a definition named "Pain Level",
            // ${DATADEFINITION_NAME} becomes "Pain Level" and ${ENUM_RULE_NAME} becomes
            // DataEnum_<ID>, the name of the rule Configure generated for that definition.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("DATADEFINITION_ID", dataDefinition.Id.ToString("N").ToUpper());
            dictionary.Add("DATADEFINITION_NAME", dataDefinition.Name);
            dictionary.Add("DATADEFINITION_RULE_NAME", $"DataDefinition_{dataDefinition.Id.ToString("N").ToUpper()}");
            dictionary.Add("ENUM_RULE_NAME", $"DataEnum_{dataDefinition.Id.ToString("N").ToUpper()}");


            // Clone copies an element together with its descendants, so the template's pattern
            // item stays untouched and can be cloned again for the next definition.
            XmlNode clonedNode = source.Clone();

            Queue<object> queue = new Queue<object>();
            queue.Enqueue(clonedNode);
            // Walks the clone breadth-first over child nodes and attributes. Text nodes and
            // attribute values get every key replaced; all other node kinds only pass their
            // children and attributes on.
            while (queue.Count > 0) //Breadth First algorithm
            {
                object item = queue.Dequeue();
                foreach (string key in dictionary.Keys)
                {
                    XmlText xmlTextItem = item as XmlText;
                    if (xmlTextItem != null)
                    {
                        xmlTextItem.Value = xmlTextItem.Value.Replace($"${{{key}}}", dictionary[key]);
                        continue;
                    }

                    XmlAttribute xmlAttributeItem = item as XmlAttribute;
                    if (xmlAttributeItem != null)
                    {
                        xmlAttributeItem.Value = xmlAttributeItem.Value.Replace($"${{{key}}}", dictionary[key]);
                        continue;
                    }

                    // Any item that is neither text nor an attribute leaves the key loop on its
                    // first pass, since only those two kinds hold values that are rewritten.
                    break;
                }

                // Attributes are XmlNodes too, so the walk also queues their text children, which
                // already hold the replaced value.
                XmlNode xmlItem = item as XmlNode;
                if (xmlItem != null)
                {
                    if (xmlItem.ChildNodes != null)
                    {
                        foreach (object element in xmlItem.ChildNodes)
                        {
                            queue.Enqueue(element);
                        }
                    }
                    if (xmlItem.Attributes != null && xmlItem.Attributes.Count > 0)
                    {
                        foreach (object element in xmlItem.Attributes)
                        {
                            queue.Enqueue(element);
                        }
                    }
                }
            }

            return clonedNode;
        }

        /// <summary>
        /// Handles the SpeechRecognized event of the SpeechRecognitionEngine control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SpeechRecognizedEventArgs"/> instance containing the event data.</param>
        private void SpeechRecognitionEngine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            var recognises = e.Result;

            // The top result is tried first. Its alternates are tried only when it yields no
            // handled command, highest confidence first, stopping at the first one that succeeds.
            if (this.ProcessSpeechRecognitionResult(recognises))
            {
                return;
            }

            //If the main speech result is not recognized, try to use the alternate phrases
            foreach (RecognizedPhrase recognise in e.Result.Alternates.OrderByDescending(x => x.Confidence))
            {
                if (ProcessSpeechRecognitionResult(recognise))
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Processes a speech recognition result.
        /// </summary>
        /// <param name="result">The recognized phrase.</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        private bool ProcessSpeechRecognitionResult(RecognizedPhrase result)
        {
            SemanticValue semantics = result.Semantics;

            // Raised for every phrase examined, before the confidence check, so listeners also see
            // alternates and phrases that go on to be rejected.
            OnGrammarMatch?.Invoke(this, result);

            //Probability validation
            if (result.Confidence > CONFIDENCE_LEVEL)
            {
                // Runs only when confidence is strictly above 0.6; a phrase at exactly 0.6 returns
                // false. A missing or non-string "command" value also returns false, which lets
                // the alternates be tried.
                string command = semantics.ContainsKey("command") ? semantics["command"].Value as string : null;
                if (command == null)
                {
                    return false;
                }

                // Pause and resume are handled even while paused. Every later command requires
                // !isPaused, so while paused those phrases fall through and return false.
                if (command.Equals("PAUSE_SPEECH"))
                {
                    this.IsPaused = true;
                    return true;
                }
                if (command.Equals("RESUME_SPEECH"))
                {
                    this.IsPaused = false;
                    return true;
                }


                if (command.Equals("NEXT_ROW") && !this.isPaused)
                {
                    // Offsets are (row, column): NEXT_ROW moves +1 row and PREVIOUS_COLUMN moves
                    // -1 column. With no subscriber the result is false, so alternates are still
                    // tried.
                    bool result1 = OnMoveFocus?.Invoke(this, 1, 0) ?? false;
                    return result1;
                }
                if (command.Equals("PREVIOUS_ROW") && !this.isPaused)
                {
                    bool result2 = OnMoveFocus?.Invoke(this, -1, 0) ?? false;
                    return result2;
                }
                if (command.Equals("NEXT_COLUMN") && !this.isPaused)
                {
                    bool result3 = OnMoveFocus?.Invoke(this, 0, 1) ?? false;
                    return result3;
                }
                if (command.Equals("PREVIOUS_COLUMN") && !this.isPaused)
                {
                    bool result4 = OnMoveFocus?.Invoke(this, 0, -1) ?? false;
                    return result4;
                }

                if (command.Equals("SET_DATADEFINITION_AND_ENUM_VALUE") && !this.isPaused)
                {
                    string idDataDefinition = semantics.ContainsKey("idDataDefinition") ? semantics["idDataDefinition"].Value as string : null;
                    string enumValue = semantics.ContainsKey("enumValue") ? semantics["enumValue"].Value as string : null;
                    int enumValueOut;
                    // Both strings must be present and enumValue must parse as int, yet the
                    // handler receives the string. A lowercase name such as "high" fails
                    // int.TryParse and falls through to false. new Guid accepts the 32-digit form
                    // written by the generated tags, but other text makes it throw.
                    if (idDataDefinition != null && enumValue != null && int.TryParse(enumValue, out enumValueOut))
                    {
                        bool result5 = OnSetCommand?.Invoke(this, new Guid(idDataDefinition), enumValue) ?? false;
                        return result5;
                    }
                }

                if (command.Equals("SELECT_DATADEFINITION") && !this.isPaused)
                {
                    string idDataDefinition = semantics.ContainsKey("idDataDefinition") ? semantics["idDataDefinition"].Value as string : null;
                    if (idDataDefinition != null)
                    {
                        // When idDataDefinition is missing, execution falls through the remaining
                        // command tests and ends with false.
                        bool result6 = OnSelectDataDefinition?.Invoke(this, new Guid(idDataDefinition)) ?? false;
                        return result6;
                    }
                }

                if (command.Equals("SET_VALUE") && !this.isPaused)
                {
                    string value = semantics.ContainsKey("value") ? semantics["value"].Value as string : null;
                    if (value != null)
                    {
                        // The spoken value is passed on as raw text; any conversion or validation
                        // is left to the handler.
                        bool result7 = OnSetValue?.Invoke(this, value) ?? false;
                        return result7;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the specified input audio device name.
        /// </summary>
        /// <param name="inputAudioDeviceName">The input audio device name.</param>
        public void Start(string inputAudioDeviceName)
        {
            // Stop runs first, so calling Start again stops the previous capture, disposes the
            // previous streamer and cancels recognition before reopening.
            this.Stop();

            // An empty name or one matching no device falls back to device 0.
            int inputAudioDevice = VoiceControl.GetAudioDeviceIndex(inputAudioDeviceName);
            // The same format drives both capture and the stream description given to the
            // recognizer, so the two agree on rate, sample size and channels.
            this.waveFormat = VoiceControl.GetWaveFormat(inputAudioDevice);

            this.speechStreamer = new SpeechStreamer();
            this.waveIn = new WaveIn();
            this.waveIn.DeviceNumber = inputAudioDevice;
            this.waveIn.WaveFormat = this.waveFormat;
            // Handlers are attached before StartRecording, so the first captured buffer already
            // reaches the streamer.
            this.waveIn.RecordingStopped += WaveIn_RecordingStopped;
            this.waveIn.DataAvailable += WaveIn_DataAvailable;
            this.waveIn.StartRecording();
            this.isRecording = true;

            this.IsPaused = false;

            if (this.speechRecognitionEngine != null)
            {
                // The format info mirrors waveFormat: 16 bits maps to Sixteen and anything else to
                // Eight, one channel maps to Mono and anything else to Stereo. For example, 44100
                // Hz, 16-bit, mono.
                this.speechRecognitionEngine.SetInputToAudioStream(
                  this.speechStreamer,
                  new SpeechAudioFormatInfo(this.waveFormat.SampleRate, this.waveFormat.BitsPerSample == 16 ? AudioBitsPerSample.Sixteen : AudioBitsPerSample.Eight, this.waveFormat.Channels == 1 ? AudioChannel.Mono : AudioChannel.Stereo)
                );
                this.speechRecognitionEngine.RecognizeAsync(RecognizeMode.Multiple);
            }

            // Set last, after capture and recognition have both been started.
            VoiceControl.Current = this;
        }
        /// <summary>
        /// Method executing when CaptureCallback receives data
        /// </summary>
        /// <param name="sender">The calling object.</param>
        /// <param name="e">The <see cref="WaveInEventArgs"/> instance containing the event data.</param>
        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            // The field is read once into a local, so the null check and the Write use the same
            // instance.
            SpeechStreamer speechStreamer = this.speechStreamer;
            if (speechStreamer != null)
            {
                var buffer = e.Buffer;
                // Only BytesRecorded bytes are written, because the buffer can be larger than what
                // was actually captured.
                speechStreamer.Write(buffer, 0, e.BytesRecorded);
            }
        }

        /// <summary>
        /// Handles the RecordingStopped event of the waveIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="StoppedEventArgs"/> instance containing the event data.</param>
        private void WaveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            // isRecording is cleared first, so the Stop below does not call StopRecording on a
            // device that has already stopped.
            this.isRecording = false;
            this.Stop();
        }

        /// <summary>
        /// Stop recording.
        /// </summary>
        private void Stop()
        {
            if (this.waveIn != null)
            {
                // Handlers are removed before StopRecording, so the RecordingStopped it raises
                // does not call Stop again through WaveIn_RecordingStopped.
                this.waveIn.RecordingStopped -= WaveIn_RecordingStopped;
                this.waveIn.DataAvailable -= WaveIn_DataAvailable;
                if (isRecording)
                    this.waveIn.StopRecording();
            }
            if (this.speechStreamer != null)
            {
                this.speechStreamer.Dispose();
            }
            if (this.speechRecognitionEngine != null)
            {
                // Cancelling ends recognition without waiting for the current phrase; Start or a
                // pending grammar update restarts it with RecognizeAsync.
                this.speechRecognitionEngine.RecognizeAsyncCancel();
            }

            this.isRecording = false;

            // Clears the shared Current whatever instance it held.
            VoiceControl.Current = null;
        }

        /// <summary>
        /// Gets the audio device id.
        /// </summary>
        /// <param name="inputAudioDeviceName">The input audio device name.</param>
        /// <returns>The audio device id.</returns>
        public static int GetAudioDeviceIndex(string inputAudioDeviceName)
        {
            // Compares each device's ProductName exactly and case-sensitively; the lowest matching
            // index among WaveIn.DeviceCount devices wins.
            if (!string.IsNullOrEmpty(inputAudioDeviceName))
            {
                int deviceCount = WaveIn.DeviceCount;
                for (int n = 0; n < deviceCount; n++)
                {
                    if (WaveIn.GetCapabilities(n).ProductName.Equals(inputAudioDeviceName))
                    {
                        return n;
                    }
                }
            }

            return 0; //default profile
        }

        /// <summary>
        /// Gets the audio stream input.
        /// </summary>
        /// <param name="inputAudioDevice">The input audio device.</param>
        /// <returns>The WaveFormat</returns>
        public static WaveFormat GetWaveFormat(int inputAudioDevice)
        {
            // Tries the preference list in order (4M16, 48M16, 2M16), and the first format the
            // device reports as supported decides the settings. A device supporting only 2M16 gets
            // 22050 Hz, 16-bit, mono. If none is supported, sampleRate stays 0 and null is
            // returned.
            WaveInCapabilities waveInCapabilities = WaveIn.GetCapabilities(inputAudioDevice);

            int sampleRate = 0;
            int bitsPerSample = 0;
            int channels = 0;

            for (int i = 0; i < inputQualityFormatPreference.Count; i++)
            {
                if (waveInCapabilities.SupportsWaveFormat(inputQualityFormatPreference[i]))
                {
                    switch (inputQualityFormatPreference[i])
                    {
                        case SupportedWaveFormat.WAVE_FORMAT_2M16:
                            sampleRate = 22050;
                            bitsPerSample = 16;
                            channels = 1;
                            break;
                        case SupportedWaveFormat.WAVE_FORMAT_4M16:
                            sampleRate = 44100;
                            bitsPerSample = 16;
                            channels = 1;
                            break;
                        case SupportedWaveFormat.WAVE_FORMAT_48M16:
                            sampleRate = 44100;
                            bitsPerSample = 16;
                            channels = 1;
                            break;
                    }
                    break;
                }
            }

            if (sampleRate > 0)
            {
                return new WaveFormat(sampleRate, bitsPerSample, channels);
            }
            return null;
        }

        /// <summary>
        /// Performs the release operation of the unmanaged resources associated with the current instance.
        /// </summary>
        public void Dispose()
        {
            // Stop runs first, so capture and recognition end before the engine is detached and
            // disposed. Nulling the field makes later ConfigureForMessageBox or UnloadGrammar
            // calls do nothing.
            this.Stop();

            if (this.speechRecognitionEngine != null)
            {
                this.speechRecognitionEngine.RecognizerUpdateReached -= SpeechRecognitionEngine_RecognizerUpdateReached;
                this.speechRecognitionEngine.SpeechRecognized -= SpeechRecognitionEngine_SpeechRecognized;
                this.speechRecognitionEngine.Dispose();
                this.speechRecognitionEngine = null;
            }
        }
    }
}
