global using CY.Arayuz;
global using CY.Belge;
global using CY.Veri;
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Windows;
global using System.Runtime.CompilerServices;
