/*
 * Four exception types that add no constructor or member to Exception.
 */
using System;

namespace Tvt.Helpcenter
{
    public class HelpCenterServiceDisableException : Exception { }

    public class HelpCenterInvalidServerException : Exception { }

    public class CatalogNotFoundException : Exception { }

    public class CatalogErrorException : Exception { }
}
