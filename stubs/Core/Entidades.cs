// Stand-in for the ixvanor platform: its core entities (languages, people, users, positions, competencies, coins, e-mail messages) as plain classes.
using System;
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;

namespace br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces
{
    public interface IEntidadeBase { int Id { get; set; } }
    public interface IIdioma : IEntidadeBase { string Sigla { get; } string Nome { get; } }
    public interface IPessoa : IEntidadeBase { string Nome { get; } }
    public interface IUsuario : IPessoa
    {
        string Email { get; }
        int IdTemaLayout { get; }
        IPosicao Posicao { get; }
        IUsuario Lider { get; }
    }
    public interface IPosicao { ICargo Cargo { get; } IDepartamento Departamento { get; } }
    public interface ICargo : IEntidadeBase { string Nome { get; } IEnumerable<ICargoCompetencia> Competencias { get; } }
    public interface ICargoCompetencia { ICompetencia Competencia { get; } }
    public interface IDepartamento : IEntidadeBase { string Nome { get; } }
    public interface ICompetencia : IEntidadeBase { string Nome { get; } IEnumerable<ICompetenciaIndicador> Indicadores { get; } }
    public interface ICompetenciaIndicador : IEntidadeBase { string Nome { get; } }
    public interface ICargoCompetenciaNivel : IEntidadeBase { string Nome { get; } }
    public interface IMoeda : IEntidadeBase { string Nome { get; } }
    public interface IMoedaValor { IMoeda Moeda { get; } decimal Valor { get; } }
    public interface IConteudoComGanhos { IEnumerable<IMoedaValor> Ganhos { get; } void DefinirGanhos(IEnumerable<IMoedaValor> ganhos); }
    public interface IMensagemEmail { string Destinatario { get; } string Template { get; } int IdTemaLayout { get; } object Modelo { get; } string Diretorio { get; } }
}

namespace br.ixvanor.produto.core.dominio.Core.Entidades
{
    public class EntidadeBase : IEntidadeBase
    {
        public virtual int Id { get; set; }
    }

    public class Idioma : EntidadeBase, IIdioma
    {
        public string Sigla { get; set; }
        public string Nome { get; set; }
    }

    public class Pessoa : EntidadeBase, IPessoa
    {
        public string Nome { get; set; }
    }

    public class Usuario : Pessoa, IUsuario
    {
        public string Email { get; set; }
        public int IdTemaLayout { get; set; }
        public int IdEmpresa { get; set; }
        public Posicao Posicao { get; set; }
        public Usuario Lider { get; set; }
        IPosicao IUsuario.Posicao => Posicao;
        IUsuario IUsuario.Lider => Lider;
    }

    public class Posicao : IPosicao
    {
        public Cargo Cargo { get; set; }
        public Departamento Departamento { get; set; }
        ICargo IPosicao.Cargo => Cargo;
        IDepartamento IPosicao.Departamento => Departamento;
    }

    public class Cargo : EntidadeBase, ICargo
    {
        public string Nome { get; set; }
        public List<CargoCompetencia> Competencias { get; set; } = new List<CargoCompetencia>();
        IEnumerable<ICargoCompetencia> ICargo.Competencias => Competencias;
    }

    public class CargoCompetencia : EntidadeBase, ICargoCompetencia
    {
        public Competencia Competencia { get; set; }
        ICompetencia ICargoCompetencia.Competencia => Competencia;
    }

    public class Departamento : EntidadeBase, IDepartamento
    {
        public string Nome { get; set; }
    }

    public class Competencia : EntidadeBase, ICompetencia
    {
        public string Nome { get; set; }
        public List<CompetenciaIndicador> Indicadores { get; set; } = new List<CompetenciaIndicador>();
        IEnumerable<ICompetenciaIndicador> ICompetencia.Indicadores => Indicadores;
    }

    public class CompetenciaIndicador : EntidadeBase, ICompetenciaIndicador
    {
        public string Nome { get; set; }
    }

    public class CargoCompetenciaNivel : EntidadeBase, ICargoCompetenciaNivel
    {
        public string Nome { get; set; }
    }

    public class Moeda : EntidadeBase, IMoeda
    {
        public string Nome { get; set; }
    }

    public class MoedaValor : EntidadeBase, IMoedaValor
    {
        public IMoeda Moeda { get; set; }
        public decimal Valor { get; set; }
    }

    public class MensagemEmail : IMensagemEmail
    {
        public MensagemEmail(string destinatario, string template, int idTemaLayout, object modelo, string diretorio)
        {
            Destinatario = destinatario;
            Template = template;
            IdTemaLayout = idTemaLayout;
            Modelo = modelo;
            Diretorio = diretorio;
        }

        public string Destinatario { get; }
        public string Template { get; }
        public int IdTemaLayout { get; }
        public object Modelo { get; }
        public string Diretorio { get; }
    }

    public class InformacoesConteudo
    {
        public int IdConteudo { get; set; }
        public int? IdContexto { get; set; }
        public int QtdQuestoes { get; set; }
        public br.ixvanor.produto.core.dominio.Core.ObjetosValor.TipoInformacaoConteudo Tipo { get; set; }
        public decimal Progresso { get; set; }
        public string Status { get; set; }
        public decimal? MediaNotas { get; set; }
    }
}
