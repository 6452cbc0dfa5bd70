/*
 * Pairs a class name with a type specification string, a default flag and two counters for
 * creations and uses. The class name is fixed at construction, while the specification, default
 * flag and counters can be changed through virtual properties that subclasses may override.
 * Nothing here increments the counters, so callers must set them.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {

    /// <summary>
    /// Class that describes a given concrete object
    /// </summary>
    [ComVisible(false)]
    public class FactoryTypeSpecification : IFactoryTypeSpecification {
        private string className;
        private string typeSpecification;
        private bool isDefault;

        /// <summary>
        /// Both counters start at zero and change only through the NumberCreated and NumberUses
        /// setters, which enforce no range, so negative values are accepted.
        /// </summary>
        private int nbrCreated;
        private int nbrUses;

        public virtual string ClassName {
            get { return className; }
        }

        public virtual bool IsDefault {
            get { return isDefault; }
            set { isDefault = value; }
        }

        public virtual int NumberCreated {
            get { return nbrCreated; }
            set { nbrCreated = value; }
        }

        public virtual int NumberUses {
            get { return nbrUses; }
            set { nbrUses = value; }
        }

        /// <summary>
        /// The setter does not repeat the constructor's null or empty check.
        /// </summary>
        public virtual string TypeSpecification {
            get { return typeSpecification; }
            set { typeSpecification = value; }
        }

        /// <summary>
        /// Rejects a null or empty className or typeSpecification with an ArgumentException naming
        /// the argument; whitespace-only strings pass because only IsNullOrEmpty is checked.
        /// </summary>
        public FactoryTypeSpecification(string className, string typeSpecification, bool isDefault) {
            if (string.IsNullOrEmpty(className))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - the argument 'className' must not be 'null' or blank", "FactoryTypeSpecification constructor"), "className");

            if (string.IsNullOrEmpty(typeSpecification))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} - the argument 'typeSpecification' must not be 'null' or blank", "FactoryTypeSpecification constructor"), "typeSpecification");

            this.className = className;
            this.typeSpecification = typeSpecification;
            this.isDefault = isDefault;

            nbrCreated = 0;
            nbrUses = 0;
        }
    }
}
