/*
 * Defines the transducer kind for auxiliary inputs. A new one made from a file name gets the
 * Auxiliary family, and on saving it adds a DirectTransducer element with value 1 to what the base
 * class writes. The constructor that takes a storage file sets no family itself.
 */
using System.Xml;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// A direct (auxiliary input) transducer in the transducer database. Its file is marked with
    /// DirectTransducer = 1.
    /// </summary>
    public class PersistentDataDirectTransducer : PersistentDataTransducer, IPersistentDataDirectTransducer
    {
        internal PersistentDataDirectTransducer(PersistentDataTransducerDatabase transducerDatabase, string fileName)
            : base(transducerDatabase, fileName)
        {
            this.family = FamilyEnum.Auxiliary;
        }

        internal PersistentDataDirectTransducer(PersistentDataTransducerDatabase transducerDatabase, IStorageFile file)
            : base(transducerDatabase, file)
        {
        }

        internal override void ExtraSaveTransducerData(XmlTextWriter writer, bool instrumentIsFull)
        {
            writer.WriteElementString("DirectTransducer", "1");
        }
    }
}
