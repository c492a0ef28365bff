/*
 * An Exception subtype that carries only a message, so callers can catch validation failures
 * separately.
 */
using System;

namespace Numerics {
    sealed class ValidationException : Exception {
        public ValidationException(string message) : base(message) {
        }
    }
}
