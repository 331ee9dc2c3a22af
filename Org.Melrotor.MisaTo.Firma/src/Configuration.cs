using System.Configuration;
using Org.Melrotor.MisaTo.API_Firma;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Configuration instance that stores values.
    /// </summary>
    /// 
    /// <!--BEGIN_SERIALIZE_DOC-->
    /// 
    /// The serialization format of this configuration is an Xml-encoded
    ///  subclass of FirmaConfiguration, FirmaBasicConfigRestrictions,
    ///  SignConfig.
    ///  It can be defined in two ways:
    /// 1) By using an Xml subtag on the desired tag of a common Xml file.
    ///  This Xml file will be readed from the directories set at
    ///  ApplicationConfig.
    /// 2) By using a dedicated xml file where data will be encapsulated
    ///  on tag xmlConfig. This is the specified format of subtags but for
    ///  approach 1).
    /// -------
    /// <xmlConfig>
    ///  <!--below all subclases of ConfigurationValue-->
    ///  <firmaConfig a="valuea" b="valueb"/>
    ///  <!--..-->
    /// </xmlConfig>
    /// --------
    ///  NOTE: In the output See SignConfig and FirmaConfiguration
    ///  for the various fields to set.
    /// 
    /// <!--END_SERIALIZE_DOC-->
    /// 
    [CustomSerializable]
    public class Configuration
    {
        /// <summary>
        /// The only stored member. It is filled from SignConfig.getDefaultInstance only when
        /// default initialization is requested.
        /// </summary>
        [CustomSerializable]
        public SignConfig signConfig;

        /// <summary>
        /// Default empty contructor
        /// </summary>
        public Configuration()
        {

        }

        /// <summary>
        /// Creates a new instance. If doDefaultInititalization is false the
        /// content values will be null.
        /// </summary>
        /// <param name="doDefaultInitialization"></param>
        public Configuration(bool doDefaultInitialization)
        {
            // With false, and with the parameterless constructor, signConfig stays null, so
            // readers must handle a missing sign configuration.
            if (doDefaultInitialization)
            {
                signConfig = SignConfig.getDefaultInstance();
            }
        }
    }
}
