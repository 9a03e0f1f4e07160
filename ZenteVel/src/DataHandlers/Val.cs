/*
 * Defines the abstract base for typed values: subclasses supply a type tag and a boxed value,
 * equality defaults to reference identity, and the operators go through the virtual Equals so
 * subclass overrides take effect.
 */
using System;

namespace ZenteVel.DataHandlers
{
    using ValueType = DataHandlers.ValType;

    public abstract class Val : IEquatable<Val>
    {
        public abstract ValueType ValueType { get; }

        public abstract object ValueObj { get; }

        /// <summary>
        /// Defaults to true; being virtual, subclasses can override it to report an unusable value.
        /// </summary>
        public virtual bool IsValid => true;

        public override string ToString()
        {
            return ValueObj.ToString();
        }

        public static bool operator ==(Val object1, Val object2)
        {
            if (object1 is null)
            {
                return object2 is null;
            }

            // The cast routes the call to the virtual Equals(object), so subtype value equality
            // applies even through Val references. Equals(Val) routes the same way.
            return object1.Equals((object)object2);
        }

        public static bool operator !=(Val object1, Val object2)
        {
            if (object1 is null)
            {
                return !(object2 is null);
            }

            return !object1.Equals((object)object2);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }
        /// <summary>
        /// Hashes only the type tag, so instances equal by reference, the only equality defined
        /// here, share a hash, while distinct values of one type collide.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + ValueType.GetHashCode();
            return hashCode;
        }

        public bool Equals(Val other)
        {
            return Equals((object)other);
        }
    }
}
