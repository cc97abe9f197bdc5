// Jobs A1–A8 of the 004 API framework and C1 of the 003 console, on the SQL Server stand-in
// (the material-out card '11' and the extension BO 1 of db/schema.sql).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using MSXML2;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using UFIDA.U8.MomServiceCommon;
using UFIDA.U8.U8APIFramework;
using UFIDA.U8.U8APIFramework.Meta;
using UFIDA.U8.U8APIFramework.Meta.Constraint;
using UFIDA.U8.U8APIFramework.Parameter;
using UFIDA.U8.U8MOMAPIFramework;
using UFIDA.U8.U8MOMAPIFramework.MomParameter;
using Xunit;

namespace Net10.Tests
{
    /// <summary>
    /// Drives the business-object API layer end to end against the shared SQL Server database. Each
    /// test signs in through clsLogin and wraps that login in a U8EnvContext. From that context it
    /// builds either brokers for an API address or a BOFactory, which creates business objects for
    /// card "11" and extension entities for extension metadata 1. The objects then pass through
    /// parameters, recordset XML, entity XML, DataSets and call-context serialisation, and every
    /// full invocation is expected to stop at the licence check. Process-wide state that tests
    /// change, the current culture and Console.Out, is restored in finally blocks.
    /// </summary>
    [Collection("SqlServer")]
    public class ApiFrameworkTests
    {
        /// <summary>
        /// Builds a fresh signed-in context on each call. clsLogin accepts any non-empty user,
        /// derives both catalog names from the account argument and ignores the server argument, so
        /// only user and acc matter here. The values are locals because Login takes every argument
        /// by reference.
        /// </summary>
        private static U8EnvContext Login()
        {
            string user = "AS", server = "(default)@995", acc = "2017", db = "demo", op = "u8user", date = "2017-06-01", ip = "192.168.0.254", pwd = "";
            U8Login.clsLogin login = new U8Login.clsLogin();
            // Asserting the result turns a refused login into an immediate test failure, instead
            // of a context whose data sources were never set.
            Assert.True(login.Login(ref user, ref server, ref acc, ref db, ref op, ref date, ref ip, ref pwd));
            U8EnvContext env = new U8EnvContext();
            env.U8Login = login;
            return env;
        }

        /// <summary>
        /// Each call signs in again and initialises a new factory from that login object; A8 calls
        /// it only so that an Init has run before U8MetaStore is read.
        /// </summary>
        private static BOFactory Factory()
        {
            BOFactory factory = new BOFactory();
            factory.Init(Login().U8Login);
            return factory;
        }

        [Fact]
        public void A1_Broker_AssignsByParameterKindAndMeetsTheLicenceCheck()
        {
            U8ApiBroker broker = new U8ApiBroker(new U8ApiAddress("U8API/MaterialOut/Add"), Login());
            broker.AssignNormalValue("sVouchType", "11");
            // Parameter names match regardless of case: the value is written as sVouchType and
            // read as SVOUCHTYPE, and DomHead and domhead below behave the same way.
            Assert.Equal("11", broker.GetResult("SVOUCHTYPE"));
            // Each assignment method is limited to one parameter kind. An unknown name, a
            // business-object parameter given a plain value, and a plain parameter given a row
            // field are each refused with their own exception type.
            Assert.Throws<MOMParameterNotExist>(() => broker.AssignNormalValue("sNothing", 1));
            Assert.Throws<U8APIParameterNotNormal>(() => broker.AssignNormalValue("DomHead", "<xml/>"));
            // Writes field cinvcode of row 0 inside the domBody business object, which GetBoParam
            // then exposes.
            broker.AssignBOValue("domBody", 0, "cinvcode", "M-1");
            Assert.Equal("M-1", broker.GetBoParam("DOMBODY")[0]["cinvcode"]);
            Assert.Throws<U8APIParameterNotBO>(() => broker.AssignBOValue("bCheck", 0, "x", 1));
            // true asks for the card's head object; A2 shows that false gives the body.
            BusinessObject head = Factory().CreateBussinessObject("11", true);
            head[0]["ccode"] = "0001";
            broker.SetBoParam("DomHead", head);
            // SetBoParam stores the given object itself, so the same reference comes back under a
            // differently cased name.
            Assert.Same(head, broker.GetBoParam("domhead"));
            // With the parameters filled, invocation reaches the licence check, and its refusal is
            // the expected end of this path.
            MomSysException refused = Assert.Throws<MomSysException>(() => broker.Invoke());
            Assert.StartsWith("OpenAPI检查错误：", refused.Message);
            broker.Release();
        }

        [Fact]
        public void A1_ComBroker_ExtensionParameterNeedsItsApiContextBeforeTheLicenceCheck()
        {
            U8EnvContext env = Login();
            U8ApiComBroker broker = new U8ApiComBroker();
            // The broker keeps the env reference, so context set on env after Connect still
            // reaches it.
            broker.Connect("U8API/MaterialOutExt/Save", env);
            broker.AssignExtBOValue("ExtBO", 0, "ccode", "0001");
            Assert.Equal("0001", broker.GetExtBoEntity("ExtBO")[0]["ccode"]);
            // The first call fails and names cSysID, so SetApiContext must run before InvokeApi;
            // once it is set, the same call goes on to the licence check.
            Assert.Contains("cSysID", Assert.Throws<MomSysException>(() => broker.InvokeApi()).Message);
            env.SetApiContext("cSysID", "ST");
            Assert.StartsWith("OpenAPI检查错误：", Assert.Throws<MomSysException>(() => broker.InvokeApi()).Message);
            broker.Disconnect();
        }

        [Fact]
        public void A1_Broker_ExtensionObjectReachesItsParameterAndClonesApart()
        {
            U8EnvContext env = Login();
            U8ApiBroker broker = new U8ApiBroker("U8API/MaterialOutExt/Save", env);
            ExtensionBusinessObject given = new ExtensionBusinessObject(Factory().CreateExtensionBussinessEntity(1));
            given[0]["ccode"] = "0002";
            // Passing an extension object as a plain value fills the extension parameter, which
            // GetExtBoEntity then reads back.
            broker.AssignNormalValue("ExtBO", given);
            Assert.Equal("0002", broker.GetExtBoEntity("ExtBO")[0]["ccode"]);

            ExtensionBusinessObject stored = broker.GetExtBoParam("ExtBO");
            // A second broker on the same address supplies a parameter distinct from the first
            // broker's.
            IMomParameter other = new U8ApiBroker("U8API/MaterialOutExt/Save", env).GetExtBoParam("ExtBO").MomParameter;
            // Clone binds the copy to the parameter passed in, while the original keeps its own;
            // the two reference checks prove both halves.
            ExtensionBusinessObject copy = stored.Clone(other);
            Assert.NotSame(other, stored.MomParameter);
            Assert.Same(other, copy.MomParameter);
        }

        [Fact]
        public void A2_BOFactory_BuildsFromTheCardAndRefusesEmptyInput()
        {
            BOFactory factory = new BOFactory();
            // An empty login string is refused before any metadata is read.
            Assert.Throws<MomSysException>(() => factory.Init(""));
            factory.Init(Login().U8Login);
            // false selects the body entity of card "11", which has no sub-entities; extension
            // metadata 1 has exactly one sub-object, Rows.
            Assert.Equal("MaterialOutBody", factory.CreateBussinessObject("11", false).EntityMeta.Name);
            Assert.False(factory.CreateBussinessObject("11", false).EntityMeta.HasSubEntity);
            Assert.Equal(new[] { "Rows" }, factory.CreateExtensionBussinessEntity(1).SubBONames);
        }

        [Fact]
        public void A3_BusinessObject_RowsChecksAndRecordsetXml()
        {
            BusinessObject bo = Factory().CreateBussinessObject("11", false);
            bo[0]["cinvcode"] = "M-1";
            // Only rows already present can be indexed; row 2 lies out of range here and throws
            // rather than growing the object.
            Assert.Throws<MomSysException>(() => bo[2]);
            try
            {
                // With field checks on, a written value is converted to the field's type and then
                // verified. The string "3" is stored as the double 3.0, and 200000 breaks the
                // maximum of iquantity.
                bo.NeedFieldsCheck = true;
                bo[0]["inum"] = "3";
                Assert.Equal(3.0, bo[0]["inum"]);
                bo[0]["iquantity"] = 12.5;
                Assert.Contains("MaxValueConstraint", Assert.Throws<MomSysException>(() => bo[0]["iquantity"] = 200000.0).Message);
            }
            finally
            {
                // Reset in finally so that the serialisation steps below run unchecked, even after
                // a failed assertion.
                bo.NeedFieldsCheck = false;
            }

            // Schema of the account table, read through ADODB; a BO reads the rows back.
            string xml = bo.ToString();
            // ToString writes the account table's schema, including its editprop attribute,
            // followed by the rows; Deserialize on a second body object restores the row value.
            Assert.Contains("name=\"editprop\"", xml);
            BusinessObject copy = Factory().CreateBussinessObject("11", false);
            copy.Deserialize(xml);
            Assert.Equal("M-1", copy[0]["cinvcode"]);

            // Inline schema written from the field metadata.
            string inline = BOToRsConverter.ConvertToRSXml(bo, true);
            // The flag true makes the converter write the schema from field metadata, so iquantity
            // is typed float.
            Assert.Matches("name=\"iquantity\".*?dt:type=\"float\"", inline);

            // A recordset returned in a parameter comes back typed by its schema.
            U8ApiBroker broker = new U8ApiBroker("U8API/MaterialOut/Add", Login());
            // A fresh broker's domBody parameter plays a returned value. Loading the recordset XML
            // as its DOM and deserialising types iquantity by the schema, so the double 12.5
            // written earlier reads back as decimal 12.5m.
            BusinessObject returned = broker.GetBoParam("domBody");
            DOMDocument dom = new DOMDocumentClass();
            dom.loadXML(xml);
            returned.Value = dom;
            returned.DeSerializeFromMOMParameter();
            Assert.Equal(12.5m, returned[0]["iquantity"]);
            returned.NeedFieldsCheck = false;
            // An empty DOM holds no recordset, and DeSerializeFromMOMParameter reports that as a
            // MomBizException.
            returned.Value = new DOMDocumentClass();
            Assert.Throws<MomBizException>(() => returned.DeSerializeFromMOMParameter());
        }

        [Fact]
        public void A3_RecordsetXml_InvariantValuesAndAStoredSchemaWithoutData()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes 3.5 as "3,5" and dates day first. The asserts therefore show that the
            // recordset XML uses invariant ISO dates and dot decimals whatever the thread culture
            // is.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                BusinessObject head = Factory().CreateBussinessObject("11", true);
                head[0]["ddate"] = new DateTime(2017, 6, 1);
                head[0]["imquantity"] = 3.5;
                string xml = head.ToString();
                Assert.Contains("ddate=\"2017-06-01T00:00:00\"", xml);
                Assert.Contains("imquantity=\"3.5\"", xml);
            }
            finally
            {
                // CurrentCulture belongs to the test thread, so it is restored even when an assert
                // fails.
                CultureInfo.CurrentCulture = culture;
            }

            BusinessObject body = Factory().CreateBussinessObject("11", false);
            XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
            ns.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            // Removing rs:data leaves the entity's metadata schema with no data section. The
            // object must still write its rows after that schema and read them back, as the M-2
            // round trip shows.
            XmlNode data = body.EntityMeta.MetaSchema.SelectSingleNode("//rs:data", ns);
            data.ParentNode.RemoveChild(data);
            body[0]["cinvcode"] = "M-2";
            BusinessObject copy = Factory().CreateBussinessObject("11", false);
            copy.Deserialize(body.ToString());
            Assert.Equal("M-2", copy[0]["cinvcode"]);
        }

        [Fact]
        public void A4_ExtensionEntity_XmlAndTablesWithItsSubEntity()
        {
            ExtensionBusinessEntity ext = Factory().CreateExtensionBussinessEntity(1);
            ext[0]["ccode"] = "0001";
            ext[0]["imquantity"] = 3.5;
            ext[0].GetSubEntity("Rows")[0]["cinvcode"] = "M-1";
            string xml = ext.ToString();
            // Each entity becomes an element named by its meta name, with its fields as attributes
            // in write order; the Rows sub-entity becomes a wrapper around the body elements.
            Assert.Equal("<MaterialOut><MaterialOutHead ccode=\"0001\" imquantity=\"3.5\"><Rows><MaterialOutBody cinvcode=\"M-1\"></MaterialOutBody></Rows></MaterialOutHead></MaterialOut>", xml);

            // ExtensionEntityXML needs metaId attributes on the root and on each sub-entity
            // wrapper. The unmarked text is refused with a plain Exception, which Assert.Throws
            // matches only by exact type.
            string marked = xml.Replace("<MaterialOut>", "<MaterialOut metaId=\"1\">").Replace("<Rows>", "<Rows metaId=\"2\">");
            ExtensionBusinessEntity back = new ExtensionEntityXML(marked).ToExtensionBusinessEntity();
            // Parsed values are typed by the metadata, so imquantity comes back as the double 3.5.
            Assert.Equal(3.5, back[0]["imquantity"]);
            Assert.Equal("M-1", back[0].GetSubEntity("Rows")[0]["cinvcode"]);
            Assert.Throws<Exception>(() => new ExtensionEntityXML(xml));

            DataSet ds = null;
            // ToDataSet fills the null reference with a new DataSet that holds one table per
            // entity, each named after its entity.
            back.ToDataSet(ref ds);
            Assert.Equal("0001", ds.Tables["MaterialOutHead"].Rows[0]["ccode"]);
            Assert.Equal("M-1", ds.Tables["MaterialOutBody"].Rows[0]["cinvcode"]);
            ADODB.RecordsetClass rs = back.ToRecordset();
            Assert.Equal(3.5, rs.Fields["imquantity"].Value);
        }

        [Fact]
        public void A4_ExtensionEntity_ValueWithMarkupCharactersReadsBack()
        {
            ExtensionBusinessEntity ext = Factory().CreateExtensionBussinessEntity(1);
            ext[0]["ccode"] = "A<1> & \"B\"";
            ExtensionBusinessEntity back = Factory().CreateExtensionBussinessEntity(1);
            // A field value with quotes, angle brackets and an ampersand survives Serialize and
            // Deserialize unchanged.
            back.Deserialize(ext.Serialize());
            Assert.Equal("A<1> & \"B\"", back[0]["ccode"]);
        }

        [Fact]
        public void A5_ContextSerializer_CallContextReadsBack()
        {
            U8EnvContext env = Login();
            env.SetApiContext("cSysID", "ST");
            MomCallContext ctx = new MomCallContext(env);
            DOMDocument msg = new DOMDocumentClass();
            msg.loadXML("<msg>ok</msg>");
            // The by-ref values cover a string, a bool, a DOM document and null; the serializer
            // must write and restore each one by its parameter's kind in the service description.
            ctx.ByRefParameters["VouchId"] = "V1";
            ctx.ByRefParameters["bCheck"] = true;
            ctx.ByRefParameters["domMsg"] = msg;
            ctx.ByRefParameters["retval"] = null;
            string desc = new U8ApiBroker("U8API/MaterialOut/Add", env).MOMServiceDescription.Xml;
            string xml = new ContextSerializer().SerializeCallContext(desc, ctx);

            // Reading into a context built on a blank U8EnvContext shows that the API context
            // value cSysID travels inside the XML itself.
            MomCallContext back = new MomCallContext(new U8EnvContext());
            new ContextSerializer().DeserializeCallContext(xml, desc, back);
            Assert.Equal(true, back.ByRefParameters["bCheck"]);
            Assert.Equal("<msg>ok</msg>", ((DOMDocument)back.ByRefParameters["domMsg"]).xml);
            Assert.Equal("ST", back.EnvContext.GetContext("cSysID"));

            // The message form and the return form carry the MOM namespace.
            string momXml = xml.Replace("<MomCallContext>", "<MomCallContext xmlns=\"urn:mom:message\">");
            MOMMessage message = new MOMMessage();
            // In the message form, the user-context data carries the context and the body carries
            // the service description.
            message.MsgHead.UserContext.UserContextData = momXml;
            message.MsgBody.MessageBodyData = desc;
            MomCallContext fromMessage = new MomCallContext(new U8EnvContext());
            new ContextSerializer().DeserializeCallContext(message, fromMessage);
            Assert.Equal("V1", fromMessage.ByRefParameters["VouchId"]);

            fromMessage.ByRefParameters["VouchId"] = "V2";
            // The return form is built from the incoming namespaced context and the updated
            // parameters; reading it into the first context carries VouchId back as V2.
            string returned = new ContextSerializer().SerializeForReturn(momXml, fromMessage);
            new ContextSerializer().DeserializeCallContextForReturn(returned, back);
            Assert.Equal("V2", back.ByRefParameters["VouchId"]);
        }

        [Fact]
        public void A6_EnvContext_LoginFillsDataSourcesAndSystemKeysAreRefused()
        {
            U8EnvContext env = Login();
            // The context exposes the connection strings that clsLogin built from the account
            // argument. The account source equals UfDbName, and the metadata source names the
            // UFMeta_ catalog, not UFDATA_.
            Assert.Equal(env.U8Login.UfDbName, env.U8AccountDataSource);
            Assert.Contains("UFMeta_2017", env.U8MetaDataSource);
            Assert.DoesNotContain("UFDATA_", env.U8MetaDataSource);
            // A key the context reserves, such as u8metadb, is refused by SetApiContext, while a
            // custom key like cSysID is stored and read back.
            Assert.Throws<MomSysException>(() => env.SetApiContext("u8metadb", "x"));
            env.SetApiContext("cSysID", "ST");
            Assert.Equal("ST", env.GetContext("cSysID"));
        }

        [Fact]
        public void A7_FieldConstraints_RefuseWhatBreaksTheirRule()
        {
            XmlDocument doc = new XmlDocument();
            // FieldMeta reads its rules from the item's attributes. The first item combines a
            // no-zero flag, the range 1 to 100, a length of 6 and two decimals; the second has
            // only a length of 3.
            doc.LoadXml("<t><item attributeid='a' fieldname='q' voucheritemtype='4' bzeroallowable='0' maxvalue='100' minvalue='1' maxlength='6' numpoint='2'/>"
                + "<item attributeid='b' fieldname='c' voucheritemtype='6' maxlength='3'/></t>");
            FieldMeta number = new FieldMeta(doc.DocumentElement.ChildNodes[0]);
            FieldMeta text = new FieldMeta(doc.DocumentElement.ChildNodes[1]);
            string error;
            // 12.5 meets every rule of the first item, so each failure below comes from the value
            // alone.
            Assert.True(number.Verify(12.5, out error));
            // Each value breaks exactly one rule. "abc" does not fit the item's kind, 0.0 is a
            // zero where bzeroallowable is 0, 101 is above 100, 0.5 is below 1, and 9.125 has
            // three decimals where two are allowed. Each message starts with the rule name, spelt
            // as in the code.
            foreach ((object value, string rule) in new (object, string)[] { ("abc", "VoucherType"), (0.0, "ZeroAlloable"), (101.0, "MaxValue"), (0.5, "MinValue"), (9.125, "NumPoint") })
            {
                Assert.False(number.Verify(value, out error));
                Assert.StartsWith(rule + "Constraint", error);
            }
            // "abcd" has four characters against a maxlength of 3.
            Assert.False(text.Verify("abcd", out error));
            Assert.StartsWith("MaxLengthConstraint", error);
        }

        [Fact]
        public void A7_FieldConstraints_FractionalBoundsAndEachNumericKind()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<t><item attributeid='a' fieldname='q' voucheritemtype='4' maxvalue='99.5' minvalue='0.5'/>"
                + "<item attributeid='b' fieldname='u' voucheritemtype='3'/><item attributeid='c' fieldname='d' voucheritemtype='5'/>"
                + "<item attributeid='d' fieldname='n' voucheritemtype='15'/><item attributeid='e' fieldname='p' voucheritemtype='16'/></t>");
            XmlNodeList items = doc.DocumentElement.ChildNodes;
            FieldMeta bounded = new FieldMeta(items[0]);
            string error;
            // Bounds are inclusive and may be fractional: 99.5 equals the maximum and passes,
            // while 99.75 and 0.25 fall outside the range 0.5 to 99.5.
            Assert.True(bounded.Verify(99.5, out error));
            Assert.False(bounded.Verify(99.75, out error));
            Assert.StartsWith("MaxValueConstraint", error);
            Assert.False(bounded.Verify(0.25, out error));
            Assert.StartsWith("MinValueConstraint", error);

            // Zero for the unsigned kinds is refused; a Number or Price value passes.
            Assert.False(new FieldMeta(items[1]).Verify(0, out error));
            Assert.StartsWith("VoucherTypeConstraint", error);
            Assert.False(new FieldMeta(items[2]).Verify(0.0, out error));
            Assert.StartsWith("VoucherTypeConstraint", error);
            Assert.True(new FieldMeta(items[3]).Verify(12.5, out error));
            Assert.True(new FieldMeta(items[4]).Verify(12.5, out error));

            ZeroAlloableConstraint zero = new ZeroAlloableConstraint();
            // A constraint can be used on its own with an attribute dictionary; its failure text
            // is the same string it exposes as VerifyFaileMessage.
            Assert.False(zero.Verify(0, new Dictionary<string, string> { { "bzeroallowable", "0" } }, out error));
            Assert.Equal(error, zero.VerifyFaileMessage);
        }

        [Fact]
        public void A8_ExtensionBOMeta_UpdateUpgradesOnlyKnownCards()
        {
            // Factory runs first so that an Init has happened before extension metadata 1 is
            // updated, and that update must succeed.
            Factory();
            U8MetaStore.GetExtensionBOMeta(1).Update();
            ExtensionBOMeta unknown = new ExtensionBOMeta();
            // A UapMetaId that names no known card makes Update throw a plain Exception.
            unknown.UapMetaId = "99\\H";
            Assert.Throws<Exception>(() => unknown.Update());
        }

        [Fact]
        public void C1_Console_LogsInFillsTheVoucherAndIsRefusedByTheLicenceCheck()
        {
            // Main is private and static, so it is found by reflection on the console assembly,
            // which is loaded by name.
            MethodInfo main = Assembly.Load("ConsoleApplication3").GetType("ConsoleApplication3.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console.Out is process-wide, so the program's output is captured here and the
            // original writer is restored in finally.
            Console.SetOut(output);
            try
            {
                // MethodInfo.Invoke wraps whatever Main throws in a TargetInvocationException, so
                // the licence-check refusal is read from InnerException.
                Exception refused = Assert.Throws<TargetInvocationException>(() => main.Invoke(null, new object[] { new string[0] })).InnerException;
                Assert.StartsWith("OpenAPI检查错误：", refused.Message);
            }
            finally
            {
                Console.SetOut(console);
            }
            // The program prints its login-success line before the failing call, so the captured
            // output starts with that line even though Main throws.
            Assert.StartsWith("登陆成功！！", output.ToString());
        }
    }
}
