// Files inside namespace Business reach these enums as Enums.X (e.g. Enums.DocumentType).
global using Enums = kernel.Enums;
