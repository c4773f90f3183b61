// Namespaces that files with no using lines for them rely on.
global using System;
global using System.Collections.Generic;
global using System.Collections.ObjectModel;
global using System.Linq;
global using System.Threading.Tasks;
global using Xamarin.Forms;
global using RenveTec.Models;
global using RenveTec.Logic.API;
global using RenveTec.Logic.SelectionComponents;
global using RenveTecCommon.Models;
global using RenveTecCommon.Enum;
global using RenveTecCommon.Response;
